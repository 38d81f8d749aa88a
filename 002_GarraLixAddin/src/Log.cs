/*
 * Configures log4net from the given XML file only when that file exists, watching it for later
 * edits, then returns the empty-named logger.
 */
using System.IO;
using log4net;
using log4net.Config;

namespace GarraLix.Addin
{
    /// <summary>
    /// Summary description for Log.
    /// </summary>
    public class Log
    {
        public static ILog GetLog(string configFile)
        {
            if(File.Exists(configFile))
            {
                XmlConfigurator.ConfigureAndWatch(new FileInfo(configFile));
            }
            return LogManager.GetLogger(string.Empty);
        }
    }
}
