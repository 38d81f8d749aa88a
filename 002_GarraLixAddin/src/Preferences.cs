using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace GarraLix.Addin
{
    /// <summary>
    /// Application settings.  This is a singleton object which is automatically loaded/saved from the user's profile.
    /// </summary>
    [Serializable]
    public sealed class Preferences
    {
        private static Preferences _instance;

        /// <summary>
        /// Load the settings from the file system or create a new one if no settings file is found.
        /// </summary>
        public static Preferences Instance
        {
            // The lazy creation has no lock, so two threads reading it first may each load a
            // separate instance.
            get
            {
                if (_instance == null)
                {
                    // Try and load file
                    if (File.Exists(settingsFile))
                    {
                        try
                        {
                            using (StreamReader stream = new StreamReader(settingsFile))
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(Preferences));
                                // The serializer sets public properties only, so any element
                                // missing from the file keeps the field default below.
                                _instance = (Preferences)serializer.Deserialize(stream);
                            }
                        }
                        catch (System.Exception)
                        {
                            // If invalid settings are found, silently overwrite them with the default settings
                            _instance = new Preferences();
                        }
                    }
                    else
                    {
                        // Create new instance
                        _instance = new Preferences();
                    }
                }

                return _instance;
            }
        }

        // Fields: properties defaults are written here
        private string _userEmail = String.Empty;
        /// <summary>
        /// These defaults apply on first run and for values absent from an older file, so both
        /// prompts start enabled.
        /// </summary>
        private bool _updatePublicationsOnSave = true;
        private bool _updateSubscriptionsOnOpen = true;

        public string UserEmail { get { return _userEmail; } set { _userEmail = value; } }

        public bool UpdatePublicationsOnSave
        {
            get { return _updatePublicationsOnSave; }
            set { _updatePublicationsOnSave = value; }
        }

        public bool UpdateSubscriptionsOnOpen
        {
            get { return _updateSubscriptionsOnOpen; }
            set { _updateSubscriptionsOnOpen = value; }
        }


        /// <summary>
        /// Save the settings to the file system.
        /// </summary>
        public void Save()
        {
            try
            {
                // Create directory if it doesn't exist
                if (!Directory.Exists(settingsFileDirectory))
                {
                    // CreateDirectory also creates missing parents and does nothing if the folder
                    // appears meanwhile.
                    Directory.CreateDirectory(settingsFileDirectory);
                }
                
                XmlSerializer serializer = new XmlSerializer(typeof(Preferences));
                // false truncates, so a failed Serialize can leave a partial file, which the next
                // load treats as invalid and replaces with defaults.
                using (StreamWriter stream = new StreamWriter(settingsFile, false))
                {
                    serializer.Serialize(stream, this);
                }
            }
            catch (System.Exception e)
            {
                // Failures are shown and reported but not thrown, so callers carry on with the
                // in-memory values.
                MessageBox.Show("Unable to save preferences: " + e.Message, "GarraLix");
                DataStore.ReportException(e, "Failed to save preferences");
            }
        }


        /// <summary>
        /// The files are stored in the following form:
        /// %AppData%\GarraLix\UserSettings.xml.
        /// Depending on the OS, the value of %AppData% may differ.
        /// For Windows XP, the value is C:\Documents and Settings\{user_name}\Application Data\GarraLix\UserSettings.xml.
        /// </summary>
        private static string settingsFileDirectory
        {
            // Resolved on each access, so the path follows the current user's roaming profile.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarraLix"); }
        }

        private static string settingsFile
        {
            get { return Path.Combine(settingsFileDirectory, "UserSettings.xml"); }
        }
    }
}
