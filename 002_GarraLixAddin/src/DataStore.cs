#region Using Directives

using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using System.Threading;

using Excel = GarraLix.Excel9.Interop;

using Microsoft.Win32;

using GarraLix.Addin.Exceptions;
using GarraLix.Addin.GarraLixWebService;
using log4net;

#endregion

namespace GarraLix.Addin
{
    /// <summary>
    /// Class DataStore : Class to centralize access to program data, including all reads and
    /// writes from Excel and all reads and writes to the Web Service. The class maintains the
    /// current user in session and includes methods as well as for user auto log on, creation
    /// and login.
    /// </summary>
    public class DataStore
    {
        
        #region Constant Values

        private static string GarraLix_PREFIX = @"LIVE_CELL";

        /// <summary>
        /// Publication names are "LIVE_CELL_PUBLICATION_{PublicationID}_{Row}_{Column}". Both
        /// prefixes share GarraLix_PREFIX, so neither is a prefix of the other and StartsWith
        /// checks can tell them apart.
        /// </summary>
        private static string PUBLICATION_PREFIX = GarraLix_PREFIX + @"_PUBLICATION_";
        private static string SUBSCRIPTION_PREFIX = GarraLix_PREFIX + @"_SUBSCRIPTION_";

        // The publication or subscription prefix needs to be followed by the {PublicationID}_{RowIndex}_{ColumnIndex}
        private static string RANGE_NAME_DELIMITER = @"_";
        
        // Length of a subscription GUID in "N" format plus the following delimiter
        private static readonly int GUID_LENGTH = 33;
        
        // Format to be added to Publication comments with {0} the description of the publication, {1} the row index, and {2} the column index
        private static string PUBLICATION_COMMENT_FORMAT = @"Publication: {0}, row={1}, column={2}";
        
        // Format to be added to subscription comments, where {0} is the description of the publication, {1} the row index, and {2} the column index
        private static string SUBSCRIPTION_COMMENT_FORMAT = @"Subscription: {0}, row={1}, column={2}";

        #endregion

        #region Static Fields

        private static readonly ILog _logger = Log.GetLog(Assembly.GetExecutingAssembly().Location + ".config");

        private static GarraLix.Addin.GarraLixWebService.DataLinkWS _webService = null;

        #endregion

        #region Public Members

        public static string SupportEmail = @"support@support.example";
        public static string SupportURL = @"https://support.example/default.asp?support";
        public static string DownloadURL = @"http://www.download.example/download";

        // Used purely as a convenience so that users don't have to re-enter email if they mistype their password
        private static string _mostRecentUserEmail = null;

        /// <summary>
        /// Connects the the web service with the appropriate URL
        /// </summary>
        public static CheckStatusResult CheckWebServiceStatus()
        {
            _logger.Debug(@"DataStore:CheckWebServiceStatus");

            string configFile = getConfigFilePath();
            Utility.Verify(File.Exists(configFile), @"Configuration file {0} does not exist", configFile);

            _logger.DebugFormat(@"DataStore:CheckWebServiceStatus Configuration file exists at {0}", configFile);

            string url;
            try
            {
                XmlDocument configurationDocument = new XmlDocument();
                configurationDocument.Load(configFile);
                XmlNode appSettings = configurationDocument.SelectSingleNode("/configuration/appSettings");
                // Missing nodes give nulls here, and the resulting exception is wrapped below.
                XmlNode WSUrlNode = appSettings.SelectSingleNode("add[@key='GarraLixWS']");
                XmlNode urlValue = WSUrlNode.Attributes.GetNamedItem("value");
                url = urlValue.Value;
            }
            catch (Exception ex)
            {
                throw new  InvalidOperationException(@"Error in obtaining web service URL from configuration file.", ex);
            }

            _webService = new GarraLix.Addin.GarraLixWebService.DataLinkWS();
            _webService.Url = url;

            _logger.InfoFormat(@"Starting GarraLix {0} with WS URL: {1}", GetProgramVersion(), url);
            
            // The server reply replaces the default support and download addresses.
            CheckStatusResult csr = _webService.CheckStatus(GetProgramVersion());
            
            DownloadURL = csr.DownloadURL;
            SupportEmail = csr.SupportEmail;
            SupportURL = csr.SupportURL;
            
            return csr;
        }

        /// <summary>
        /// getConfigFilePath() returns the path of the configuration file next to the assembly
        /// </summary>
        /// <returns>string</returns>
        private static string getConfigFilePath()
        {
            // The config file is expected beside the assembly under its name plus ".config".
            string existingLocation = Assembly.GetExecutingAssembly().CodeBase;
            String configLocation = existingLocation + @".config";

            // CodeBase is a URI; its local path is the absolute file path on every system.
            return new Uri(configLocation).LocalPath;
        }

        /// <summary>
        /// Launches the default operating system browser
        /// </summary>
        /// <param name="url"></param>
        public static void LaunchBrowser(string url)
        {
            Utility.Verify(!Utility.IsNullOrEmpty(url), "URL must not be null or empty");

            Uri uri;
            // Only absolute http or https addresses are launched, so other schemes and relative
            // paths are refused.
            Utility.Verify(Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps),
                "URL must be an absolute http or https address");

            _logger.DebugFormat(@"LaunchBrowser: {0}", url);

            Process proc = new Process();
            string browser = getDefaultBrowser();
            if (!Utility.IsNullOrEmpty(browser))
            {
                proc.StartInfo.FileName = browser;
                // The URI is quoted so it stays one argument.
                proc.StartInfo.Arguments = "\"" + uri.AbsoluteUri + "\"";
            }
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono's shell cannot open an address, so the desktop's opener starts the browser.
                proc.StartInfo.FileName = "xdg-open";
                proc.StartInfo.Arguments = "\"" + uri.AbsoluteUri + "\"";
                proc.StartInfo.UseShellExecute = false;
            }
            else
            {
                proc.StartInfo.FileName = uri.AbsoluteUri;
                proc.StartInfo.UseShellExecute = true;
            }
            proc.StartInfo.RedirectStandardOutput = false;
            proc.Start();
        }

        /// <summary>
        /// DiagnosticsString() returns a summary string that can be used for error reporting with the web service
        /// </summary>
        public static string GetDiagnosticsString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("GarraLix Version: {0}{1}", GetProgramVersion(), Environment.NewLine);
            sb.AppendFormat("Config file: {0}{1}", getConfigFilePath(), Environment.NewLine);
            sb.AppendFormat("WS URL: {0}{1}", (_webService != null) ? _webService.Url : "Not instantiated", Environment.NewLine);
            sb.AppendFormat("User email: {0}{1}", _mostRecentUserEmail, Environment.NewLine);

            return sb.ToString();
        }

        private static string getDefaultBrowser()
        {
            string browser;
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false))
                {
                    // The registry command may contain quotes and arguments; the text up to and
                    // including ".exe" is kept.
                    browser = key.GetValue(null).ToString().ToLower().Replace("\"", "");
                    if (! browser.EndsWith("exe"))
                    {
                        // If ".exe" is absent LastIndexOf returns -1, so Substring(0, 3) is taken
                        // and the check below fails, falling back to the shell.
                        browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);
                    }
                    Utility.Verify(browser.EndsWith("exe"), "If it doesn't end with exe, give up");
                        
                    return browser;
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(@"getDefaultBrowser failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Login() logs in a user
        /// </summary>
        /// <param name="email">string</param>
        /// <param name="password">string</param>
        /// <param name="excelApplication">Excel.Application</param>
        /// <param name="dataStore">out DataStore</param>
        /// <returns>LoginResult</returns>
        public static LoginResult Login(string email, string password, Excel.Application excelApplication, out DataStore dataStore)
        {
            // CheckWebServiceStatus must run first to create the web service client.
            Utility.Verify(_webService != null, @"_webService is null, did you remember to call CheckWebServiceStatus?");
            _logger.DebugFormat(@"Login: email {0}", email);

            dataStore = null;

            LoginResult result = _webService.Login(email, password);

            if (result.Result == LoginResultCode.Success)
            {
                // A DataStore is only created on success; otherwise the out value stays null.
                dataStore = new DataStore(result.NameAndEmail.Name, result.NameAndEmail.Email, password, excelApplication, result.MaximumCellsToPublish);
            }

            // Recorded even on failure so the email can be filled in again.
            _mostRecentUserEmail = email;
            return result;
        }

        /// <summary>
        /// getProgramVersion() returns the value of the Version represented in the AssemblyInfo.cs file
        /// </summary>
        /// <returns>String representation of the Version of the program</returns>
        public static String GetProgramVersion()
        {
            Assembly assem = Assembly.GetAssembly(typeof(DataStore));
            Utility.Verify(assem != null, @"Cannot get the Assembly for the DataStore type");
            return assem.GetName().Version.ToString();
        }

        /// <summary>
        /// RegisterNewUser() creates a user account associated with an email on the web service
        /// </summary>
        /// <param name="email">string</param>
        /// <param name="name">string</param>
        /// <param name="password">string</param>
        /// <returns>RegisterNewUserResult</returns>
        public static RegisterNewUserResult RegisterNewUser(string email, string name, string password)
        {
            _logger.DebugFormat(@"DataStore:RegisterNewUser with '{0}' and '{1}'", email, name);
            Utility.Verify(_webService != null, @"_webService is null, did you remember to call CheckWebServiceStatus?");
            
            return _webService.RegisterNewUser(email, name, password);
        }

        public static ResetPasswordResult ResetPassword(string email)
        {
            Utility.Verify(_webService != null, @"_webService is null, did you remember to call CheckWebServiceStatus?");

            return _webService.ResetPassword(email);
        }

        public static ChangePasswordResult ChangePassword(string email, string currentPassword, string newPassword)
        {
            Utility.Verify(_webService != null, @"_webService is null, did you remember to call CheckWebServiceStatus?");

            return _webService.ChangePassword(email, currentPassword, newPassword);
        }

        /// <summary>
        /// ReportException() calls the ReportException() call on the Web service
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="additionalInformation">string</param>
        public static void ReportException(Exception ex, string additionalInformation)
        {
            // A null description is treated as empty so the version and thread can be appended.
            if (additionalInformation == null)
                additionalInformation = String.Empty;

            additionalInformation += string.Format(@"Version {0}. ", GetProgramVersion());
            additionalInformation += string.Format(@"Happened on the '{0}' thread. ", Thread.CurrentThread.Name);

            string exception = ex.ToString();
            // ReportException has no null check, so CheckWebServiceStatus must have run first.
            _webService.ReportError(_mostRecentUserEmail, exception, additionalInformation);

            _logger.DebugFormat(@"ReportException: Exception: {0}; AdditionalInformation: {1}", exception, additionalInformation);
        }

        #endregion

        #region Member Fields and .ctor

        private readonly Contact _user = null;
        private string _password = null;
        // Cached contacts (so we don't have to always call the web service to get them)
        private ArrayList _contacts = null;
        private int _maximumCellsToPublish = -1;
        private Excel.Application _excelApplication = null;

        private DataStore(string userName, string userEmail, string password, Excel.Application excelApplication, int maximumCellsToPublish)
        {
            _user = new Contact(userName, userEmail);
            _password = password;
            _excelApplication = excelApplication;
            _maximumCellsToPublish = maximumCellsToPublish;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the logged in user
        /// </summary>
        public Contact User
        {
            get { return _user; }
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// AddContact() adds a contact (to the web service and the current user object)
        /// </summary>
        /// <param name="contactEmail"></param>
        /// <param name="newContact"></param>
        /// <returns></returns>
        public AddContactResult AddContact(string contactEmail, out Contact newContact)
        {
            _logger.DebugFormat(@"AddContaact for '{0}'", contactEmail);
            newContact = null;

            String contactName;
            AddContactResult result = _webService.AddContact(_user.Email, _password, contactEmail, out contactName);

            if (result == AddContactResult.Success)
            {
                newContact = new Contact(contactName, contactEmail);
                // Reset the cached contacts so that the new contact gets retrieved when we request all contacts again
                _contacts = null;
            }
            return result;
        }

        /// <summary>
        /// Contacts property returns all of the current user's contacts (equivalent to GetContacts(""))
        /// </summary>
        public ArrayList Contacts
        {
            get
            {
                // Contacts are fetched once and cached until a contact is added or the user logs
                // out.
                if (_contacts == null)
                {
                    NameAndEmail[] contacts = _webService.GetUserContacts(_user.Email, _password);
                    _contacts = new ArrayList(contacts.Length);
                    foreach (NameAndEmail name in contacts)
                    {
                        _contacts.Add(new Contact(name));
                    }
                    // Sorts by name, or by email where the name is empty.
                    _contacts.Sort(new SortByName());
                }
                return _contacts;
            }
        }

        /// <summary>
        /// Currently, nothing actually needs to happen on the client-side as we aren't holding
        /// on to a session id.  However, we still call this method so that code will be changed
        /// in the future.
        /// </summary>
        public void LogOutCurrentUser()
        {
            _logger.DebugFormat(@"LogOutCurrentUser");
            _contacts = null;
        }

        /// <summary>
        /// Add the data in the supplied range to the web service.  Also tag the cells in the supplied
        /// range with Excel Ranges of LIVE_CELL_PUBLICATION_{PublicationID}_{RowIndex}_{ColumnIndex}
        /// </summary>
        /// <param name="range"></param>
        /// <param name="description"></param>
        /// <param name="contacts"></param>
        /// <returns></returns>
        public int AddPublication(Excel.Range range, String description, ArrayList contacts)
        {
            if (range == null)
                throw new ArgumentNullException(@"range");
            Utility.Verify(!Utility.IsNullOrEmpty(description), @"Publication must contain a description");
            Utility.Verify(!ContainsDataType(range, CellDataType.Subscription), @"Publication range must not contain a subscription");

            _logger.DebugFormat(@"AddPublication: Range: {0}, Description: {1}", range.get_Address(true, true, Excel.XlReferenceStyle.xlA1, true, ExcelUtilities.MISSING_VALUE), description);

            // Rows times columns is the cell count, e.g. 10 rows by 20 columns is 200 cells,
            // checked against the server-supplied limit before anything is sent.
            if (range.Rows.Count * range.Columns.Count > _maximumCellsToPublish)
            {
                ArrayList ranges = new ArrayList();
                ranges.Add(range);
                throw new PublicationResultException(
                    string.Format(@"You may only publish a maximum of {0} cells in a single publication.  The currently selected range contains {1} cells.", _maximumCellsToPublish, (range.Rows.Count * range.Columns.Count))
                    , ranges
                );
            }

            // The publisher is always added as a recipient. Note this changes the caller's list.
            if (!contacts.Contains(_user.Email))
                contacts.Add(_user.Email);

            String[] contactArray = new String[contacts.Count];
            contacts.CopyTo(contactArray);

            CellData[] cellData = ExcelUtilities.GetDataForRange(range);
            
            int rows = range.Rows.Count;
            int columns = range.Columns.Count;

            int publicationId;
            PublicationResult result = _webService.CreateNewPublication(_user.Email, _password, description, rows, columns,
                                                                        cellData, contactArray, out publicationId);

            // Names and comments are added only after the server reports success, so a failed
            // publish leaves the workbook untouched.
            throwExceptionFromResult(result, range);

            try
            {
                // Screen updating is turned off during the per-cell loop and restored in finally
                // so a failure part way never leaves Excel frozen.
                _excelApplication.ScreenUpdating = false;

                Excel.Range startingCell = (Excel.Range)range.Cells[1, 1];

                Excel.Names names = ((Excel._Workbook)range.Worksheet.Parent).Names;

                for (int row = 1; row <= rows; row++)
                {
                    for (int column = 1; column <= columns; column++)
                    {
                        Excel.Range cell = startingCell.get_Offset(row - 1, column - 1);

                        StringBuilder rangeName = new StringBuilder(PUBLICATION_PREFIX);
                        rangeName.Append(publicationId.ToString());
                        rangeName.Append(RANGE_NAME_DELIMITER);
                        rangeName.Append(row.ToString());
                        rangeName.Append(RANGE_NAME_DELIMITER);
                        rangeName.Append(column.ToString());

                        names.Add(rangeName.ToString(), cell, false, 
                            ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, 
                            ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, 
                            ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE);

                        String commentText = string.Format(PUBLICATION_COMMENT_FORMAT, description, row, column);
                        ExcelUtilities.AppendTextToComment(cell, commentText);
                    }
                }
            }
            finally
            {
                _excelApplication.ScreenUpdating = true;
            }
            
            return publicationId;
        }

        /// <summary>
        /// Add the specified publication identified by the specified publication ID as a subscription in
        /// the specified range.  Also tag the cells in the supplied range with 
        /// Excel Ranges of LIVE_CELL_SUBSCRIPTION_{SubscriptionID}_{PublicationID}_{RowIndex}_{ColumnIndex}
        /// </summary>
        /// <param name="range"></param>
        /// <param name="publicationID"></param>
        public void AddSubscription(Excel.Range range, int publicationID)
        {
            _logger.DebugFormat(@"AddSubscription: {0} for publicationID {1}", range.get_Address(true, true, Excel.XlReferenceStyle.xlA1, true, ExcelUtilities.MISSING_VALUE), publicationID);

            Excel.Range startingCell = (Excel.Range)range.Cells[1, 1];

            Publication publication = GetPublication(publicationID);

            // Bounds checking
            if (startingCell.Column + publication.Columns - 1 > ExcelUtilities.MAX_COLUMNS_IN_WORKSHEET)
            {
                throw new InvalidSubscriptionRangeException(@"The range required for the data exceeds the maximum columns allowed.");
            }
            if (startingCell.Row + publication.Rows - 1 > ExcelUtilities.MAX_ROWS_IN_WORKSHEET)
            {
                throw new InvalidSubscriptionRangeException(@"The range required for the data exceeds the maximum rows allowed.");
            }

            // The target size comes from the publication, not the selected range; only the
            // selection's top-left cell matters.
            Excel.Range publicationRange = range.Worksheet.get_Range(startingCell, startingCell.get_Offset(publication.Rows - 1, publication.Columns - 1));
            
            // Existing subscription tags in the target area are cleared first so cells are not
            // left tagged to two subscriptions.
            RemoveLinks(publicationRange, CellDataType.Subscription);

            try
            {
                _excelApplication.ScreenUpdating = false;

                Excel.Names names = ((Excel._Workbook)range.Worksheet.Parent).Names;

                for (int row = 1; row <= publication.Rows; row++)
                {
                    for (int column = 1; column <= publication.Columns; column++)
                    {
                        Excel.Range cell = startingCell.get_Offset(row - 1, column - 1);
                        
                        // Add range name to associated range
                        StringBuilder rangeName = new StringBuilder(SUBSCRIPTION_PREFIX);
                        
                        // The subscription ID is guaranteed to never collide and does not represent any specific cell in the publication.
                        Guid subscriptionID = Guid.NewGuid();
                        // The GUID is written first so each subscription name is unique even when
                        // the same publication is subscribed several times in one workbook;
                        // Names.Add with an existing name would otherwise redefine it.
                        rangeName.Append(subscriptionID.ToString(@"N"));
                        rangeName.Append(RANGE_NAME_DELIMITER);

                        rangeName.Append(publicationID.ToString());
                        rangeName.Append(RANGE_NAME_DELIMITER);

                        rangeName.Append(row.ToString());
                        rangeName.Append(RANGE_NAME_DELIMITER);

                        rangeName.Append(column.ToString());

                        names.Add(rangeName.ToString(), cell, false, 
                            ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, 
                            ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, 
                            ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE);


                        // Populate the data from the server and set the comment
                        CellData subscriptionCellData = FindCellData(publication.Data, row, column);

                        cell.Value = subscriptionCellData.Data;

                        cell.NumberFormat = subscriptionCellData.Format;

                        String commentText = string.Format(SUBSCRIPTION_COMMENT_FORMAT, publication.Description, row, column);

                        ExcelUtilities.SetCommentText(cell, commentText);
                    }
                }
            }
            finally
            {
                _excelApplication.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// FindCellData() is a convenience method to find a given cell representation in an array
        /// </summary>
        /// <param name="dataArray">array of CellData to be searched</param>
        /// <param name="row">row position to find</param>
        /// <param name="column">column position to find</param>
        /// <returns>The CellData object at the given location</returns>
        public static CellData FindCellData(CellData[] dataArray, int row, int column)
        {
            foreach (CellData item in dataArray)
            {
                if (item.Row == row && item.Column == column)
                {
                    return item;
                }
            }

            // A missing cell is an error, never a default value.
            throw new InvalidOperationException(string.Format(@"findCellData failed, dataArray has {0} elements, but none match row {1} and column {2}", dataArray.Length, row, column));
        }

        /// <summary>
        /// Call retrieves all of the publications that exist in the current contact's
        /// live cells and are stored in the currently open Excel workbooks.
        /// 
        /// The preview results only include enough data to represent the first row
        /// and column of each publication.
        /// </summary>
        /// <returns>ArrayList of Publication objects</returns>
        public ArrayList GetPublicationsInOpenWorkBooks()
        {
            _logger.Debug(@"GetPublicationsInOpenWorkBooks");

            // Fetch all the publications in the current contact's live cell
            Publication[] publicationsForUser = _webService.GetPublicationPreviewsFromContact(_user.Email, _password, _user.Email, 1, 1);

            // Create an ArrayList for the IDs of publications in the open workbooks
            ArrayList userPublications = new ArrayList();

            // Collect all the publications from the open workbooks
            Excel.Workbooks workbooks = _excelApplication.Workbooks;
            foreach (Excel.Workbook workbook in workbooks)
            {
                ArrayList names = getNamesOfType(workbook, CellDataType.Publication);

                foreach (Excel.Name publicationName in names)
                {
                    PublicationParameters parameters = getParametersFromRangeName(publicationName);

                    int publicationID = parameters.PublicationID;
                    
                    // Each publication id is listed once even though each of its cells has a name.
                    if (!userPublications.Contains(publicationID))
                    {
                        userPublications.Add(publicationID);
                    }
                }
            }

            // Create a new array with the intersection of the the live cell publications and the 
            // publications in the user's workbook(s)
            ArrayList publicationsInWorkBook = new ArrayList();
            foreach (Publication publication in publicationsForUser)
            {
                if (userPublications.Contains(publication.PublicationID))
                {
                    publicationsInWorkBook.Add(publication);
                }
            }

            return publicationsInWorkBook;
        }

        /// <summary>
        /// Call obtains all of the contacts (online or not) that <b>publicationID</b> has
        /// contacts for.
        /// </summary>
        /// <param name="publicationID"></param>
        /// <returns>Contacts that the specified publication is distributing to</returns>
        public Contact[] GetPublicationsContacts(int publicationID)
        {
            _logger.DebugFormat(@"GetPublicationsContacts for id {0}", publicationID);

            NameAndEmail[] contacts = _webService.GetPublicationsContacts(_user.Email, _password, publicationID);
            return Contact.FromArray(contacts);
        }

        /// <summary>
        /// Call allows a publication's description and contact's to be modified as long as it
        /// was published from this user.
        /// </summary>
        /// <param name="publication"></param>
        /// <param name="updatedDescription"></param>
        /// <param name="contacts"></param>
        public void UpdatePublication(Publication publication, String updatedDescription, ArrayList contacts)
        {
            _logger.DebugFormat(@"UpdatePublication for ID {0} with new description of {1}", publication.PublicationID, updatedDescription);

            int publicationID = publication.PublicationID;

            String[] contactsArray = new String[contacts.Count];
            contacts.CopyTo(contactsArray);

            PublicationResult result = _webService.UpdatePublication(_user.Email, _password, publicationID, updatedDescription, contactsArray);
            throwExceptionFromResult(result);

            Excel.Workbooks workbooks = _excelApplication.Workbooks;
            foreach (Excel.Workbook workbook in workbooks)
            {
                ArrayList names = getNamesOfType(workbook, CellDataType.Publication);

                foreach (Excel.Name rangeName in names)
                {
                    PublicationParameters parameters = getParametersFromRangeName(rangeName);
                    if (parameters.PublicationID == publicationID)
                    {
                        // Update the comment on the range to reflect the new description
                        ExcelUtilities.ReplaceDescriptionInComment(rangeName.RefersToRange, publication.Description, updatedDescription);
                    }
                }
            }
        }

        /// <summary>
        /// Call gets all of the users that are able to publish to the current user.  
        /// In other words, this is the set of unique senders of publications in all of 
        /// the user's live cells.
        /// </summary>
        /// <returns>All contacts that are able to publish an item to the current user</returns>
        public Contact[] GetAllUsersPublishingToUser()
        {
            NameAndEmail[] contacts = _webService.GetAllUsersPublishingToUser(_user.Email, _password);
            return Contact.FromArray(contacts);
        }

        /// <summary>
        /// Call returns a list of publications from the specified contact.
        /// The returning publications will be truncated to <b>maxRows</b> and <b>maxColumns</b>
        /// and will contain data only for those points included.
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="maxRows"></param>
        /// <param name="maxColumns"></param>
        /// <returns>Truncated list of all publications that exist in the specified contact's Live Cell</returns>
        public Publication[] PreviewPublicationsFromContact(String contact, int maxRows, int maxColumns)
        {
            return _webService.GetPublicationPreviewsFromContact(_user.Email, _password, contact, maxRows, maxColumns);
        }

        /// <summary>
        /// Get a publication from the web service based on it's publicationID
        /// </summary>
        /// <param name="publicationID"></param>
        /// <returns>Specified publication from the web service</returns>
        public Publication GetPublication(int publicationID)
        {
            Publication publication = null;
            PublicationResult result = _webService.GetPublication(_user.Email, _password, publicationID,
                                                                  out publication);
            throwExceptionFromResult(result);

            return publication;
        }

        /// <summary>
        /// Update all of the Ranges that are tagged with GarraLix ranges in all open Excel
        /// workbooks.
        /// </summary>
        public void SynchronizeData()
        {
            Excel.Workbooks workbooks = _excelApplication.Workbooks;
            foreach (Excel.Workbook workbook in workbooks)
            {
                SynchronizeData(workbook, DataStore.SynchronizeType.Both);
            }
        }

        /// <summary>
        /// Update ranges for a specific workbook.  The types of updates that take place are
        /// specified by @see SynchronizeType.
        /// </summary>
        /// <param name="workBook"></param>
        public void SynchronizeData(Excel.Workbook workBook, SynchronizeType synchronizeType)
        {
            // None does nothing and skips the screen updating toggle.
            if (synchronizeType == SynchronizeType.None)
            {
                return;
            }

            try
            {
                _logger.DebugFormat(@"SynchronizeData");
                _excelApplication.ScreenUpdating = false;

                // Publications are sent before subscriptions are read, so a workbook subscribing
                // to its own publication gets the freshly sent values.
                if (synchronizeType == SynchronizeType.Both || synchronizeType == SynchronizeType.SendPublicationData)
                {
                    sendPublicationUpdates(workBook);
                }

                if (synchronizeType == SynchronizeType.Both || synchronizeType == SynchronizeType.UpdateSubscriptions)
                {
                    updateSubscriptions(workBook);
                }
            }
            finally
            {
                _excelApplication.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Show an InputBox to select a range of cells in the application
        /// </summary>
        /// <returns>Range of cells selected or null if the prompt is cancelled</returns>
        public Excel.Range ShowRangePicker(string initialSelection)
        {
            Excel.Range result = null;

            bool done = false;
            while (!done)
            {
                result = null;

                // show dialog (this can be bool false if user cancels)
                object selectedRange = _excelApplication.InputBox("Click a continuous range of cells.", "Cell reference", initialSelection, 
                    ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE, 8);

                // InputBox returns false when cancelled, otherwise a Range because of type 8.
                if (selectedRange is bool && ((bool)selectedRange) == false)
                {
                    done = true;
                }
                else
                {
                    result = (Excel.Range)selectedRange;

                    // Verify that the number of areas is a single area, otherwise complain and repeat the loop
                    if (result.Areas.Count != 1)
                    {
                        MessageBox.Show(@"A continuous range of cells must be selected.", @"GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        // Keep showing the dialog box until the reference is valid
                    }
                    else
                    {
                        done = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Call determines if a data type of type dataType is present in the passed workbook
        /// </summary>
        /// <param name="workBook"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static bool ContainsDataType(Excel.Workbook workBook, CellDataType dataType)
        {
            ArrayList names = getNamesOfType(workBook, dataType);
            return names.Count > 0;
        }

        /// <summary>
        /// Call determines if the given range contains any live cells of the specified type, or
        /// for {@see CellDataType.ExcelData} any non-empty cells.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public bool ContainsDataType(Excel.Range range, CellDataType dataType)
        {
            switch (dataType)
            {
                case CellDataType.ExcelData:
                    // Range names can still exist without any information being added to them
                    for (int row = 1; row <= range.Cells.Rows.Count; row++)
                    {
                        for (int column = 1; column <= range.Cells.Columns.Count; column++)
                        {
                            Excel.Range cell = (Excel.Range)range.Cells[row, column];
                            
                            object cellValue = cell.Value;

                            if (cellValue != null && !Utility.IsNullOrEmpty(cellValue.ToString()))
                                return true;
                        }
                    }
                    break;

                case CellDataType.Publication:
                case CellDataType.Subscription:
                    ArrayList names = getNamesInRange(range);
                    foreach (Excel.Name name in names)
                    {
                        if (name.Name.StartsWith(PUBLICATION_PREFIX) && dataType == CellDataType.Publication)
                            return true;
                        if (name.Name.StartsWith(SUBSCRIPTION_PREFIX) && dataType == CellDataType.Subscription)
                            return true;
                    }
                    break;

                // Only the three listed types are expected.
                default:
                    Utility.Verify(false, @"Unexpected CellDataType: {0}", dataType);
                    break;
            }

            return false;
        }

        public Publication RangeContainsEntirePublication(Excel.Range selectedRange)
        {
            // Verify that it is a single continous range
            if (selectedRange.Areas.Count != 1)
            {
                _logger.Debug(@"RangeContainsEntirePublication: selectedRange is not a single, continuous range");
                return null;
            }

            // Get publication ID, rows, and columns from the first name in the selected range
            Publication originalPublication = null;

            
            // Determine if the selected range contains any PUBLICATION data at all
            if (ContainsDataType(selectedRange, CellDataType.Publication))
            {
                // Check for any subscriptions in the selected range
                if (ContainsDataType(selectedRange, CellDataType.Subscription))
                {
                    _logger.Debug(@"RangeContainsEntirePublication: Selected range contains subscriptions");
                    return null;
                }

                ArrayList names = getNamesInRange(selectedRange);
                // A user's own names over the cells, such as a table's, are no publication tags.
                for (int i = names.Count - 1; i >= 0; i--)
                {
                    if (!((Excel.Name) names[i]).Name.StartsWith(PUBLICATION_PREFIX))
                    {
                        names.RemoveAt(i);
                    }
                }

                // Each published cell carries exactly one name, so a range covering a whole
                // publication has as many names as cells. A mismatch means extra or missing tags.
                int count = selectedRange.Count;
                if (count != names.Count)
                {
                    _logger.Debug(@"RangeContainsEntirePublication: Names with selected range does not equal the number of cells");
                    return null;
                }

                // The first name picks the publication that all other names must match; names is
                // non-empty here because ContainsDataType found a publication name.
                PublicationParameters originalParameters = getParametersFromRangeName((Excel.Name) names[0]);

                originalPublication = GetPublication(originalParameters.PublicationID);

                // Don't go on checking if the selected range is not the same size as the original publication
                if (selectedRange.Rows.Count != originalPublication.Rows || selectedRange.Columns.Count != originalPublication.Columns)
                {
                    _logger.DebugFormat(@"RangeContainsEntirePublication: Size of selected range '{0},{1}' does not match size of publication '{2},{3}'",
                        selectedRange.Rows, selectedRange.Columns, originalPublication.Rows, originalPublication.Columns);
                    return null;
                }

                // Get array for the number of rows and columns and clear each of its elements
                int[,] rowsAndColumns = new int[originalPublication.Rows, originalPublication.Columns];

                foreach (Excel.Name name in names)
                {
                    PublicationParameters parameters = getParametersFromRangeName(name);

                    // Verify that the publication is the same as the first name's publication
                    if (parameters.PublicationID != originalPublication.PublicationID)
                    {
                        _logger.DebugFormat(@"RangeContainsEntirePublication: Cell is a publication for '{0}', which differs from the first publication '{1}'",
                            parameters.PublicationID, originalPublication.PublicationID);
                        return null;
                    }
                    
                    // Marks each (row, column) seen; indices are 1-based in the name, so subtract
                    // one. An index outside the publication's size throws here.
                    rowsAndColumns.SetValue(1, parameters.RowIndex - 1, parameters.ColumnIndex - 1);
                }

                // Ensure there are no missing names as well
                for (int i = 0; i < originalPublication.Rows; i++)
                {
                    for (int j = 0; j < originalPublication.Columns; j++)
                    {
                        if ((int)rowsAndColumns.GetValue(i, j) != 1)
                        {
                            _logger.DebugFormat(@"RangeContainsEntirePublication: Publication at position ({0},{1}) was not found.", i, j);
                            return null;
                        }
                    }
                }
            }
            else
            {
                _logger.Debug(@"RangeContainsEntirePublication: Selected range does not contain any publications");
                return null;
            }

            return originalPublication;
        }

        /// <summary>
        /// Call deletes a publication from the live cell and any comments / range names in live cells that
        /// are the publication with the passed in publication ID.
        /// </summary>
        /// <param name="publication"></param>
        public void DeletePublication(Publication publication)
        {
            _logger.DebugFormat(@"DeletePublication for ID {0}", publication.PublicationID);

            try
            {
                _excelApplication.ScreenUpdating = false;

                int publicationID = publication.PublicationID;
                PublicationResult result = _webService.DeletePublication(_user.Email, _password, publicationID);
                throwExceptionFromResult(result);

                Excel.Workbooks workbooks = _excelApplication.Workbooks;
                foreach (Excel.Workbook workbook in workbooks)
                {
                    ArrayList names = getNamesOfType(workbook, CellDataType.Publication);

                    foreach (Excel.Name rangeName in names)
                    {
                        PublicationParameters parameters = getParametersFromRangeName(rangeName);

                        if (parameters.PublicationID == publicationID)
                        {
                            // Remove the comment from the range
                            Excel.Range range = rangeName.RefersToRange;

                            // Comments are only touched after the server accepts the delete.
                            ExcelUtilities.DeleteComment(range, publication.Description);

                            // Remove the range name
                            rangeName.Delete();
                        }
                    }
                }
            }
            finally
            {
                _excelApplication.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Remove any links (both range names and comments) from the selected range
        /// </summary>
        /// <param name="range"></param>
        /// <param name="dataType"></param>
        public void RemoveLinks(Excel.Range range, CellDataType dataType)
        {
            for (int i = 1; i <= range.Areas.Count; i++)
            {
                Excel.Range area = range.Areas[i];
                ArrayList names = getNamesInRange(area);
                // Walks backwards because name.Delete() removes entries from the workbook's Names
                // collection while the loop runs.
                for (int j = names.Count - 1; j >= 0; j--)
                {
                    Excel.Name name = (Excel.Name) names[j];
                    // Invalid names are skipped because RefersToRange would fail on them.
                    if (ExcelUtilities.IsRangeNameValid(name))
                    {
                        bool shouldDelete = false;
                        switch (dataType)
                        {
                            case CellDataType.Publication:
                                shouldDelete = name.Name.StartsWith(PUBLICATION_PREFIX);
                                break;

                            case CellDataType.Subscription:
                                shouldDelete = name.Name.StartsWith(SUBSCRIPTION_PREFIX);
                                break;

                            case CellDataType.PublicationOrSubscription:
                                shouldDelete = name.Name.StartsWith(SUBSCRIPTION_PREFIX) || name.Name.StartsWith(PUBLICATION_PREFIX);
                                break;
                            // Plain data has no tags to remove.
                            case CellDataType.ExcelData:
                                throw new ArgumentOutOfRangeException(@"dataType", @"ExcelData not supported");
                        }

                        if (shouldDelete)
                        {
                            Excel.Range rangeToDelete = name.RefersToRange;

                            // A null description is passed for any tagged cell being unlinked.
                            ExcelUtilities.DeleteComment(rangeToDelete, null);

                            name.Delete();
                        }
                    }
                }
            }
        }
   
        #endregion

        #region Private Methods

        /// <summary>
        /// Call sends the data of all cells in the workbook that are tagged as publications to the
        /// server and adds comments to those cells that are missing one
        /// </summary>
        private void sendPublicationUpdates(Excel.Workbook workBook)
        {
            // Collect the cell values per publication id
            Hashtable publicationCells = new Hashtable();

            ArrayList names = getNamesOfType(workBook, CellDataType.Publication);

            Hashtable tempHash = new Hashtable();

            foreach (Excel.Name rangeName in names)
            {
                PublicationParameters parameters = getParametersFromRangeName(rangeName);
                Excel.Range range = rangeName.RefersToRange;

                CellData cellData = ExcelUtilities.GetDataForCell(range, parameters.RowIndex, parameters.ColumnIndex);
                    
                // Remember the cells without a comment so that one can be added below
                if (!ExcelUtilities.HasComment(range))
                {
                    // PublicationParameters is the key, so two names with equal parameters would
                    // make Hashtable.Add throw.
                    tempHash.Add(parameters, range);
                }

                if (!publicationCells.ContainsKey(parameters.PublicationID))
                {
                    publicationCells.Add(parameters.PublicationID, new ArrayList());
                }
                ArrayList cellDatas = (ArrayList)publicationCells[parameters.PublicationID];
                cellDatas.Add(new ClientCellData(cellData, range));
            }

            // Update the cell values on the server
            foreach (int publicationID in publicationCells.Keys)
            {
                ArrayList cells = (ArrayList)publicationCells[publicationID];
                CellData[] cellDataArray = ClientCellData.CopyCellDatasToArray(cells);
                PublicationResult dataResult = _webService.UpdatePublicationData(_user.Email, _password, publicationID,
                                                                                 cellDataArray);
                // Failures report the ranges of the publication being sent, so the caller can show
                // the user which cells are affected.
                throwExceptionFromResult(dataResult, ClientCellData.CopyRangesToArrayList(cells));
            }

            // Add comments for cells that didn't have a comment
            Hashtable descriptions = new Hashtable();
            IDictionaryEnumerator enumerator = tempHash.GetEnumerator();
            while (enumerator.MoveNext())
            {
                PublicationParameters parameters = (PublicationParameters)enumerator.Key;
                Excel.Range range = (Excel.Range)enumerator.Value;

                // Fetch and cache the description for the publication
                if (!descriptions.ContainsKey(parameters.PublicationID))
                {
                    Publication publication = null;
                    PublicationResult result = _webService.GetPublication(_user.Email, _password,
                                                                          parameters.PublicationID, out publication);
                    throwExceptionFromResult(result);

                    descriptions.Add(parameters.PublicationID, publication.Description);
                }

                string description = (string)descriptions[parameters.PublicationID];

                String commentText = string.Format(PUBLICATION_COMMENT_FORMAT, description, parameters.RowIndex, parameters.ColumnIndex);
                ExcelUtilities.AppendTextToComment(range, commentText);
            }
        }

        /// <summary>
        /// Check if any cells in the passed in workbook are tagged as subscriptions and updates
        /// the data for each of the subscriptions each time this function is called.
        /// </summary>
        /// <param name="workBook"></param>
        private void updateSubscriptions(Excel.Workbook workBook)
        {
            // Collect the cell locations of all cells tagged as subscriptions per publication id
            Hashtable publicationCells = new Hashtable();

            ArrayList names = getNamesOfType(workBook, CellDataType.Subscription);
            foreach (Excel.Name rangeName in names)
            {
                // The publication id can be looked up from the range name
                PublicationParameters parameters = getParametersFromRangeName(rangeName);

                CellLocation location = new CellLocation();
                location.Row = parameters.RowIndex;
                location.Column = parameters.ColumnIndex;

                if (!publicationCells.ContainsKey(parameters.PublicationID))
                {
                    publicationCells.Add(parameters.PublicationID, new ArrayList());
                }
                ArrayList cellLocations = (ArrayList)publicationCells[parameters.PublicationID];
                cellLocations.Add(new ClientCellLocation(location, rangeName.RefersToRange));
            }

            // Fetch the cell values from the server
            foreach (int publicationID in publicationCells.Keys)
            {
                ArrayList cellLocations = (ArrayList)publicationCells[publicationID];
                CellLocation[] cellLocationArrays = ClientCellLocation.CopyCellLocationsToArray(cellLocations);
                
                CellData[] dataArray = null;
                string description = null;
                PublicationResult dataResult = _webService.GetPublicationData(_user.Email, _password, publicationID,
                                                                              cellLocationArrays, out dataArray, out description);
                throwExceptionFromResult(dataResult, ClientCellLocation.CopyRangesToArrayList(cellLocations));

                // Make sure we actually received a result...
                Utility.Verify(dataArray.Length == cellLocationArrays.Length, @"Did not receive the same number of CellData objects as CellLocation objects requested");

                // Update the cell data for each range
                foreach (ClientCellLocation cellLocation in cellLocations)
                {
                    CellData cellData = FindCellData(dataArray, cellLocation.CellLocation.Row, cellLocation.CellLocation.Column);

                    Excel.Range range = cellLocation.Cell;
                    
                    range.Value = cellData.Data;

                    range.NumberFormat = cellData.Format;

                    // Update the comment with the publication description and the row and column indexes
                    String commentText = string.Format(SUBSCRIPTION_COMMENT_FORMAT, description, cellLocation.CellLocation.Row, cellLocation.CellLocation.Column);
                    ExcelUtilities.SetCommentText(range, commentText);
                }
            }
        }

        private PublicationParameters getParametersFromRangeName(Excel.Name rangeName)
        {
            string rangeValue = Convert.ToString(rangeName.Name);

            string rangeNameWithoutPrefix = null;
            if (rangeValue.StartsWith(PUBLICATION_PREFIX))
            {
                rangeNameWithoutPrefix = rangeValue.Substring(PUBLICATION_PREFIX.Length);
            } 
            else if (rangeValue.StartsWith(SUBSCRIPTION_PREFIX))
            {
                // Subscription names carry a 32-character "N"-format GUID plus "_" after the
                // prefix; skipping GUID_LENGTH (33) leaves "{PublicationID}_{Row}_{Column}", e.g.
                // "LIVE_CELL_SUBSCRIPTION_<32 hex>_42_3_5" becomes "42_3_5". Changing the GUID
                // format or delimiter breaks this offset.
                rangeNameWithoutPrefix = rangeValue.Substring(SUBSCRIPTION_PREFIX.Length + GUID_LENGTH);
            } 
            else
            {
                throw new InvalidOperationException(@"Range Name is not a GarraLix range name");
            }

            char[] splitChars = RANGE_NAME_DELIMITER.ToCharArray();
            // Splitting relies on the prefix having been stripped, so the values are publication
            // id, row and column in that order; the underscores inside the prefixes must never
            // reach this split.
            string[] values = rangeNameWithoutPrefix.Split(splitChars);

            return new PublicationParameters(values);
        }
        
        /// <summary>
        /// Get all of the names in a given range
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        private ArrayList getNamesInRange(Excel.Range range)
        {
            ArrayList result = new ArrayList();

            object missing = ExcelUtilities.MISSING_VALUE;
            
            Excel.Worksheet worksheet = range.Worksheet;

            Excel.Workbook workbook = (Excel.Workbook)worksheet.Parent;
            Excel.Names names = workbook.Names;

            // Workbook.Names and Worksheet.Names act differently, so you can't use this for 
            // worksheet level ranges
            for (int i = 1; i <= names.Count; i++)
            {
                Excel.Name name = names.Item(i, missing, missing);
                if (!Utility.IsNullOrEmpty(name.RefersTo.ToString()))
                {
                    Excel.Range nameRange = null;
                    try 
                    {
                        // If the workbook-level name doesn't intersect with the specified worksheet we'll get an exception
                        nameRange = range.Worksheet.get_Range(name.RefersTo.ToString(), missing);
                    }
                    catch
                    {
                    }
                
                    if (nameRange != null)
                    {
                        // Determine if the range refered by this name matches the range specified
                        object intersectingRanges = _excelApplication.Intersect(nameRange, range, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing,
                            missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);

                        if (intersectingRanges != null)
                        {
                            // We have a live cell
                            result.Add(name);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// No ranges are attached when the failure is not tied to specific cells.
        /// </summary>
        private void throwExceptionFromResult(PublicationResult result)
        {
            throwExceptionFromResult(result, (ArrayList)null);
        }

        /// <summary>
        /// Wraps a single range in a list for the exception.
        /// </summary>
        private static void throwExceptionFromResult(PublicationResult result, Excel.Range range)
        {
            ArrayList ranges = new ArrayList();
            ranges.Add(range);

            throwExceptionFromResult(result, ranges);
        }

        /// <summary>
        /// Success returns silently; known failure codes become typed exceptions carrying the
        /// affected ranges; any other code throws ArgumentOutOfRangeException.
        /// </summary>
        private static void throwExceptionFromResult(PublicationResult result, ArrayList ranges)
        {
            switch (result.ResultCode)
            {
                case PublicationResultCode.Success:
                    break;

                case PublicationResultCode.PublicationDoesNotExist:
                case PublicationResultCode.NotAllowedToViewPublication:
                case PublicationResultCode.NotPublicationOwner:
                    throw new PublicationResultException(result.ResultCode, result.ErrorMessage, ranges);

                case PublicationResultCode.PublicationDeleted:
                    throw new PublicationDeletedException(result.ResultCode, result.ErrorMessage, ranges);

                default:
                    throw new ArgumentOutOfRangeException(@"result", string.Format(@"An unknown error result of '{0}' was received.", result.ResultCode));
            }
        }

        private static ArrayList getNamesOfType(Excel.Workbook workBook, CellDataType type)
        {
            // ExcelData has no name prefix, so it cannot be looked up by name.
            Utility.Verify(type != CellDataType.ExcelData, @"ExcelData not supported");
           
            ArrayList names = new ArrayList();

            Excel.Names wbnames = workBook.Names;
            int count = wbnames.Count;
            // Go in reverse order
            for (int i = count; i >= 1; --i)
            {
                Excel.Name name = wbnames.Item(i, ExcelUtilities.MISSING_VALUE, ExcelUtilities.MISSING_VALUE);

                string nameText = name.Name;
                switch (type)
                {
                    case CellDataType.PublicationOrSubscription:
                        if (!nameText.StartsWith(PUBLICATION_PREFIX) && !nameText.StartsWith(SUBSCRIPTION_PREFIX))
                        {
                            continue;
                        }
                        break;

                    case CellDataType.Publication:
                        if (!nameText.StartsWith(PUBLICATION_PREFIX))
                        {
                            continue;
                        }
                        break;

                    case CellDataType.Subscription:
                        if (!nameText.StartsWith(SUBSCRIPTION_PREFIX))
                        {
                            continue;
                        }
                        break;
                }

                // At this point we have a GarraLix name

                // Skip any stray range names we found
                if (ExcelUtilities.IsRangeNameValid(name))
                {
                    names.Add(name);
                }
            }

            return names;
        }

        #endregion

        #region SortByName Class

        public class SortByName : IComparer
        {
            public int Compare(Object lhs, Object rhs)
            {
                Contact lvalue = (Contact) lhs;
                // Contacts without a name sort by their email instead.
                string lstr = (lvalue.Name != string.Empty ? lvalue.Name : lvalue.Email);
                Contact rvalue = (Contact) rhs;
                string rstr = (rvalue.Name != string.Empty ? rvalue.Name : rvalue.Email);
                return lstr.CompareTo(rstr);
            }
        }

        #endregion

        #region SynchronizeType Enum

        /// <summary>
        /// The values are flags: Both is 3, the union of 1 and 2.
        /// </summary>
        public enum SynchronizeType
        {
            None = 0,
            SendPublicationData = 1, // bitmask
            UpdateSubscriptions = 2, // bitmask
            Both = SendPublicationData | UpdateSubscriptions
        };

        #endregion
    }
}
