/*
 * Turns the add-in's menu commands and workbook events into GarraLix actions in Excel. The data
 * commands (publish, subscribe, delete, edit publications, synchronize) each follow the same
 * sequence: they return early when excelInEditMode reports a cell being edited, get a session
 * through loginIfNeeded, then open a modal dialog or call DataStore. The session is the static
 * _dataStore, which is null when logged out. loginIfNeeded fills it and raises UserLoggedIn, while
 * logout and a password change clear it and raise UserLoggedOut. Synchronization failures carried
 * by PublicationResultException are answered by selecting the affected cells and optionally
 * unlinking them, and other failures go to ProcessUnhandledException.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using log4net;
using GarraLix.Excel9.Interop;
using GarraLix.Office9.Interop;
using GarraLix.Addin.Exceptions;
using Application = GarraLix.Excel9.Interop.Application;

namespace GarraLix.Addin
{
    public class ClientApplication
    {
        /// <summary>
        /// Static, so the session is shared by every ClientApplication and by the static members;
        /// while it is null, each call to loginIfNeeded shows the login dialog again.
        /// </summary>
        private static DataStore _dataStore = null;                         // the data store, initialized once the user has logged in
        private readonly static ILog _logger = GarraLix.Addin.Log.GetLog(Assembly.GetExecutingAssembly().Location + ".config");

        /// <summary>
        /// Both events are raised with null sender and null arguments; Connect subscribes to enable
        /// Logout and disable Login on UserLoggedIn, and the reverse on UserLoggedOut.
        /// </summary>
        public static event EventHandler UserLoggedIn = null;               // event raised any time a user logs in
        public static event EventHandler UserLoggedOut = null;              // event raised any time a user logs out

        private Application _excelApplication;
        /// <summary>
        /// Overwritten by every constructor call, so Instance returns the most recently constructed
        /// ClientApplication.
        /// </summary>
        private static ClientApplication _instance = null;                  // the instance the add-in's connection code created

        public ClientApplication(Application excelApplication)
        {
            _excelApplication = excelApplication;
            _instance = this;
            // GarraLix's text in a cell comment is one block: it starts at a delimiter followed by the prefix
            ExcelUtilities.COMMENT_DELIMITER = "\n";
            ExcelUtilities.COMMENT_PREFIX = "GarraLix: ";
        }

        public static ClientApplication Instance
        {
            get { return _instance; }
        }

        public ILog Log
        {
            get { return _logger; }
        }


        /// <summary>
        /// If the user is not currently logged in, this method will prompt the user.
        /// </summary>
        /// <returns>DataStore if the user is logged in, otherwise null</returns>
        private DataStore loginIfNeeded()
        {
            // Only a call made while logged out shows the dialog; later calls return the cached
            // session at once. A cancelled dialog leaves everything unchanged and returns null,
            // which callers treat as "do nothing".
            if (_dataStore == null)                 // Not currently logged in yet? 
            {
                // The dialog is prefilled with the email saved at the last successful login; on OK
                // it exposes the DataStore of the new session.
                LogInDialog dialog = new LogInDialog(Preferences.Instance.UserEmail, _excelApplication);
                DialogResult dialogResult = dialog.ShowDialog(); // Prompt user for login credentials

                if (dialogResult == DialogResult.OK) // Are the user's credentials OK?
                {
                    _logger.DebugFormat("loginIfNeeded: User logged in with email {0}", dialog.DataStore.User.Email);
                    Preferences.Instance.UserEmail = dialog.DataStore.User.Email;
                    // The email is saved before the session is stored, so if Save throws,
                    // _dataStore stays null and the user remains logged out.
                    Preferences.Instance.Save();             // Remember who logged in for next time

                    _dataStore = dialog.DataStore;
                    // The null check is needed because invoking an event with no subscribers
                    // throws NullReferenceException.
                    if (UserLoggedIn != null)
                    {
                        UserLoggedIn(null, null);            // notify all subscribers that the user logged in
                    }
                }
            }
            return _dataStore;
        }

        public static bool CheckWebServiceVersionAndAvailability()
        {
            GarraLixWebService.CheckStatusResult statusMsg = null;
            // The using block restores the cursor even when CheckWebServiceStatus throws; the
            // exception itself still reaches the caller.
            using (new WaitCursor())
            {
                statusMsg = DataStore.CheckWebServiceStatus();
            }
            if (!Utility.IsNullOrEmpty(statusMsg.Message))
            {
                _logger.DebugFormat("checkVersionAndAvailability: status message was: {0}", statusMsg.Message);
                RichMessageBox.Show(statusMsg.Message);
            }
            // The server's message, if any, has already been shown; the flag is returned
            // unchanged.
            return statusMsg.AllowMoreCalls;
        }

        // Public interface
        public void TEST_login(string username, string password, Application excelApplication)
        {
            // Logs in directly with the given credentials, skipping the dialog, the saved email
            // and UserLoggedIn, so the Login and Logout menu items keep their logged-out state.
            DataStore.Login(username, password, excelApplication, out _dataStore);
        }

        public void Login()
        {
            // The returned session is discarded; a cancelled dialog leaves the user logged out
            // with no message.
            loginIfNeeded();
        }            

        public static void LogoutCurrentUser()
        {
            // Clearing the static session is all logout does locally; the next command that calls
            // loginIfNeeded prompts again.
            _dataStore = null;
            _logger.Info("User has logged out");
            System.Windows.Forms.MessageBox.Show("Thank you for using GarraLix.  You are now logged out.", "GarraLix", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            if (UserLoggedOut != null)
            {
                UserLoggedOut(null, null);            // notify all subscribers that the user logged out
            }
        }

        public void Options()
        {
            // OptionsDialog is built from the session, so a cancelled login skips it.
            DataStore dataStore = loginIfNeeded();
            if (dataStore != null)
            {
                OptionsDialog dialog = new OptionsDialog(dataStore, Preferences.Instance);
                dialog.ShowDialog();
            }
        }

        public void ChangePassword()
        {
            // Takes the current session without calling loginIfNeeded; when nobody is logged in
            // the dialog is given null.
            ChangePasswordDialog dialog = new ChangePasswordDialog(_dataStore);
            dialog.ShowDialog();
            // Only a completed change ends the session; cancelling keeps the user logged in.
            if (dialog.ChangedPassword)
            {
                System.Windows.Forms.MessageBox.Show("Your GarraLix password has been changed.  You will be prompted to login with your new password the next time you use GarraLix.", "GarraLix", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                // Dropping the session forces a fresh login with the new password; UserLoggedOut
                // lets the login and logout menu items show it.
                _dataStore = null;
                if (UserLoggedOut != null)
                {
                    UserLoggedOut(null, null);
                }
            }
        }

        public void ShowHelp()
        {
            DataStore.LaunchBrowser(@"http://www.garralix.com/1.8/help/");      
        }

        public void AboutBox()
        {
            AboutBox about = new AboutBox(DataStore.SupportEmail);
            about.ShowDialog();
        }

        /// <summary>
        /// Runs three checks before PublishDialog: edit mode, login, and whether the selection
        /// already holds a whole publication. A selection over data that needs synchronizing is
        /// refused, with an offer to synchronize. A selection holding an existing publication can
        /// be edited in place. Otherwise, or when the user answers No, PublishDialog opens on the
        /// selection.
        /// </summary>
        public void PublishData()
        {
            _logger.Debug("ClientApplication:PublishData");
            if (excelInEditMode)
            {
                return;
            }
            DataStore dataStore = loginIfNeeded();
            if (dataStore != null)
            {
                Range selection = null;
                // selection stays null when Excel's selection is not a cell range, such as a
                // drawing object, and is then passed on as null.
                if (_excelApplication.Selection is Range)
                {
                    selection = (Range)_excelApplication.Selection;
                }

                GarraLixWebService.Publication existingPublication = null;
                try
                {
                    // A non-null result means the selection covers an existing publication; a
                    // PublicationResultException means it touches data that must be synchronized
                    // first.
                    existingPublication = dataStore.RangeContainsEntirePublication(selection);
                }
                catch (PublicationResultException)
                {
                    DialogResult getDialogResult = System.Windows.Forms.MessageBox.Show(
                                "Unable to publish data because the selected range contains data that must be synchronized." + Environment.NewLine +
                                "Would you like to synchronize now?",
                                "GarraLix",
                                MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Error);
                    // Either answer ends the command; only Yes synchronizes first.
                    if (getDialogResult == DialogResult.Yes)
                    {
                        // Synchronize runs its own edit-mode and login checks before
                        // synchronizing.
                        Synchronize();
                    }
                    return;
                }
                // Answering No falls through to PublishDialog, exactly as when no publication was
                // found.
                if (existingPublication != null)
                {
                    string modifyMessage = String.Format("Would you like to modify the selected publication?{0}{0}'Yes' to modify the selected publication.{0}'No' to create a new publication.", Environment.NewLine);
                    DialogResult modifyDialogResult = System.Windows.Forms.MessageBox.Show(modifyMessage,
                                                "GarraLix",
                                                MessageBoxButtons.YesNo,
                                                System.Windows.Forms.MessageBoxIcon.Question);
                    if (modifyDialogResult == DialogResult.Yes)
                    {
                        EditPublicationDetailsDialog editDialog = new EditPublicationDetailsDialog(existingPublication, _dataStore);
                        if (editDialog.ShowDialog() == DialogResult.OK)
                        {
                            using (new WaitCursor())
                            {
                                // Changes are sent only when the edit dialog returns OK; in either
                                // case the method returns without opening PublishDialog.
                                _dataStore.UpdatePublication(existingPublication, editDialog.Description, editDialog.Contacts);
                            }
                        }
                        return;
                    }
                }
                try
                {
                    // Excel takes no keyboard or mouse input while the dialog runs; the finally
                    // block restores input even if the dialog throws, otherwise Excel would stay
                    // unresponsive.
                    _excelApplication.Interactive = false;
                    PublishDialog publish = new PublishDialog(dataStore, selection, _dataStore.Contacts);
                    publish.ShowDialog();
                }
                finally
                {
                    _excelApplication.Interactive = true;
                }
            }
        }

        public void SubscribeToData()
        {
            if (excelInEditMode)
            {
                return;
            }
            _logger.Debug("ClientApplication:SubscribeToData");
            DataStore dataStore = loginIfNeeded();
            if (dataStore != null)
            {
                // Get range that user wants to subscribe
                Range selection = null;
                // Same rule as publishing: a non-range selection reaches SubscribeDialog as null.
                if (_excelApplication.Selection is Range)
                {
                    selection = (Range)_excelApplication.Selection;
                }
                try
                {
                    _excelApplication.Interactive = false;
                    SubscribeDialog subscribeDialog = new SubscribeDialog(dataStore, _excelApplication, selection);
                    subscribeDialog.ShowDialog();
                }
                finally
                {
                    _excelApplication.Interactive = true;
                }
            }
        }

        public void Delete()
        {
            if (excelInEditMode)
            {
                return;
            }
            _logger.Debug("ClientApplication:Delete");
            DataStore dataStore = loginIfNeeded();
            if (dataStore != null)
            {
                object selection = _excelApplication.Selection;
                Range range = selection as Range;
                if (range != null)
                {
                    // Publications are checked first, so a range holding both publications and
                    // subscriptions is refused as a whole and nothing is removed. A non-range
                    // selection ends the command silently.
                    if (dataStore.ContainsDataType(range, CellDataType.Publication))
                    {
                        System.Windows.Forms.MessageBox.Show("Unable to continue because the selected range contains publications.  To delete a publication, please select Edit/Delete Publications from the GarraLix menu.", "GarraLix", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    else if (dataStore.ContainsDataType(range, CellDataType.Subscription))
                    {
                        dataStore.RemoveLinks(range, CellDataType.Subscription);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(String.Format("There are no subscriptions in the range you selected.{0}Please reselect the subscription cells you want to delete and then select 'Delete' again.", Environment.NewLine), "GarraLix", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }
            }
        }

        public void EditPublications()
        {
            if (excelInEditMode)
            {
                return;
            }
            _logger.Debug("ClientApplication:EditPublications");
            DataStore dataStore = loginIfNeeded();
            if (dataStore != null)
            {
                EditPublicationsDialog editDialog = new EditPublicationsDialog(dataStore);
                editDialog.ShowDialog();
            }
        }

        public void Synchronize()
        {
            if (excelInEditMode)
            {
                return;
            }
            _logger.Debug("ClientApplication:Synchronize");
            DataStore dataStore = loginIfNeeded();
            if (dataStore != null)
            {
                // With a null workbook, synchronize calls the parameterless SynchronizeData, so
                // the Both type passed here is not forwarded.
                synchronize(
                                null,
                                DataStore.SynchronizeType.Both);
            }
        }

        /// <summary>
        /// Runs a synchronization under the wait cursor and turns its failures into dialogs. A
        /// PublicationResultException selects the cells it lists and explains its result code. When
        /// that code calls for it, the GarraLix links are removed from those cells. Any other
        /// exception goes to ProcessUnhandledException, but exceptions thrown while handling a
        /// PublicationResultException are not caught by that sibling catch and reach the caller.
        /// </summary>
        private void synchronize(Workbook workBook, DataStore.SynchronizeType synchronizeType)
        {
            try
            {
                using (new WaitCursor())
                {
                    if (workBook == null)
                    {
                        _dataStore.SynchronizeData();
                    }
                    else
                    {
                        _dataStore.SynchronizeData(workBook, synchronizeType);
                    }
                }
            }
            catch (PublicationResultException publicationResultException)
            {
                _logger.Debug("ClientApplication:synchronize: publicationResultException is " + publicationResultException.ToString());
                try
                {
                    // Screen updating stays off while sheets are activated and ranges selected;
                    // the finally block turns it back on however the handler exits.
                    _excelApplication.ScreenUpdating = false;
                    // Select the cells corresponding to the publication
                    object missing = ExcelUtilities.MISSING_VALUE;
                    if (publicationResultException.Ranges != null)
                    {
                        for (int i = 0; i < publicationResultException.Ranges.Count; i++)
                        {
                            Range range = (Range)publicationResultException.Ranges[i];
                            // Example: for ranges A1:B2 and D5 on one sheet, the first pass
                            // selects A1:B2 and the second selects Union(A1:B2, D5), so the
                            // selection grows by one range per pass.
                            if (i == 0)
                            {
                                range.Worksheet.Activate();
                                range.Select();
                            }
                            else
                            {
                                range.Worksheet.Activate();
                                // Union takes two required ranges and 28 optional ones, each
                                // filled with the missing value.
                                _excelApplication.Union((Range)_excelApplication.Selection, range,
                                    missing, missing, missing, missing,
                                    missing, missing, missing, missing,
                                    missing, missing, missing, missing,
                                    missing, missing, missing, missing,
                                    missing, missing, missing, missing,
                                    missing, missing, missing, missing,
                                    missing, missing, missing, missing).Select();
                            }
                        }
                    }
                    // Switching updating on and off again lets Excel repaint once, so the selected
                    // cells show behind the message boxes that follow.
                    _excelApplication.ScreenUpdating = true;
                    _excelApplication.ScreenUpdating = false;

                    bool doServerSideCleanup = false;
                    // PublicationDeleted removes the links without asking; PublicationDoesNotExist
                    // and NotAllowedToViewPublication remove them only on Yes; NotPublicationOwner
                    // only informs.
                    switch (publicationResultException.Result)
                    {
                        case GarraLixWebService.PublicationResultCode.PublicationDoesNotExist:
                        case GarraLixWebService.PublicationResultCode.NotAllowedToViewPublication:
                            DialogResult dialogResult = MessageBox.Show(publicationResultException.Message + Environment.NewLine +
                                "Would you like your subscription to this publication removed from your spreadsheet?", "GarraLix", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                            doServerSideCleanup = (dialogResult == DialogResult.Yes);
                            break;
                        case GarraLixWebService.PublicationResultCode.PublicationDeleted:
                            MessageBox.Show(publicationResultException.Message + Environment.NewLine + "Your subscription to this publication will be removed from your spreadsheet.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            doServerSideCleanup = true;
                            break;
                        case GarraLixWebService.PublicationResultCode.NotPublicationOwner:
                            MessageBox.Show("You can not update the publication in the selected range because you are not the publisher.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        default:
                            // Any other code is reported through Utility.Verify and leaves
                            // doServerSideCleanup false.
                            Utility.Verify(false, "Unexpected PublicationResultCode '{0}'", publicationResultException.Result);
                            break;
                    }
                    if (doServerSideCleanup)
                    {
                        foreach (Range range in publicationResultException.Ranges)
                        {
                            _dataStore.RemoveLinks(range, CellDataType.PublicationOrSubscription);
                        }
                    }
                }
                finally
                {
                    _excelApplication.ScreenUpdating = true;
                }
            }
            catch (Exception exception)
            {
                ProcessUnhandledException(exception);
            }
        }

        /// <summary>
        /// Handles both workbook events: onSave is true for the before-save event and false for
        /// open. Each path asks only when its preference is on and the workbook holds the matching
        /// GarraLix data. A login prompt appears only after a Yes. Every exception raised here,
        /// including from login or synchronization, goes to ProcessUnhandledException instead of
        /// back into Excel's event.
        /// </summary>
        public void OnWorkbookSaveOrOpen(Workbook workBook, bool onSave)
        {
            try
            {
                _logger.Debug("ClientApplication:OnWorkbookSaveOrOpen");
                // None is replaced only by a Yes answer, so a declined prompt or a disabled
                // preference skips both login and synchronization.
                DataStore.SynchronizeType synchronizeType = DataStore.SynchronizeType.None;
                if (onSave)
                {
                    // Asks only when the preference is on and the workbook contains publications,
                    // so workbooks without GarraLix data never trigger a login prompt.
                    if (Preferences.Instance.UpdatePublicationsOnSave && DataStore.ContainsDataType(workBook, CellDataType.Publication))
                    {
                        if (System.Windows.Forms.MessageBox.Show(String.Format("The workbook '{0}' contains GarraLix Publications.  Would you like to publish your current data to your contacts?", workBook.Name),
                                                                "GarraLix",
                                                                MessageBoxButtons.YesNo,
                                                                MessageBoxIcon.Question)
                                == DialogResult.Yes)
                        {
                            synchronizeType = DataStore.SynchronizeType.SendPublicationData;
                        }
                    }
                }
                else
                {
                    /* Not onSave means its a Workbook_Open event */
                    if (Preferences.Instance.UpdateSubscriptionsOnOpen && DataStore.ContainsDataType(workBook, CellDataType.Subscription))
                    {
                        if (System.Windows.Forms.MessageBox.Show(String.Format("The workbook '{0}' contains GarraLix data.  Would you like to retrieve any new subscription values for this workbook?", workBook.Name),
                                                                "GarraLix",
                                                                MessageBoxButtons.YesNo,
                                                                MessageBoxIcon.Question)
                                == DialogResult.Yes)
                        {
                            synchronizeType = DataStore.SynchronizeType.UpdateSubscriptions;
                        }
                    }
                }
                if (synchronizeType != DataStore.SynchronizeType.None)
                {
                    DataStore dataStore = loginIfNeeded();
                    if (dataStore != null)
                    {
                        synchronize(workBook, synchronizeType);
                    }
                }
            }
            catch (Exception exception)
            {
                ProcessUnhandledException(exception);
            }
        }

        /// <summary>
        /// Detects cell editing indirectly: Excel disables menu commands while a cell is edited, so
        /// the enabled state of one built-in control on the worksheet menu bar is used as the flag.
        /// The getter shows the warning itself, so callers only return. Any failure yields false,
        /// and the command proceeds.
        /// </summary>
        private bool excelInEditMode
        {
            get
            {
                try
                {
                    bool isInEditMode = false;

                    // CommandBars is read through late-bound reflection and then cast to the
                    // interop type.
                    object commandBarsObject = _excelApplication.GetType().InvokeMember("CommandBars", System.Reflection.BindingFlags.GetProperty, null, _excelApplication, null);
                    CommandBars commandBars = (CommandBars)commandBarsObject;

                    CommandBar commandBar = commandBars["Worksheet Menu Bar"];
                    object missing = ExcelUtilities.MISSING_VALUE;
                    // FindControl looks up the control by ID, and the last argument makes the
                    // search recursive through submenus; if nothing is found, reading Enabled
                    // throws and the catch returns false.
                    CommandBarButton itemMerge = (CommandBarButton)commandBar.FindControl(missing, 18, missing, missing, true);
                    if (!itemMerge.Enabled)
                    {
                        System.Windows.Forms.MessageBox.Show("Please finish editing the cell before issuing the GarraLix command.", "GarraLix", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        isInEditMode = true;
                    }

                    _logger.DebugFormat("Excel is in edit mode = {0}", isInEditMode);
                    return isInEditMode;
                }
                catch (System.Exception exception)
                {
                    _logger.ErrorFormat("Error getting edit mode" + exception.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// This method processes exceptions that occur while running the Add-in, and reports them to our web service.
        /// </summary>
        public static void ProcessUnhandledException(Exception ex)
        {
            if (!InternetConnectionAvailable())
            {
                string message = "Your computer's Internet connection is not working.  GarraLix requires a functioning Internet connection.  If you are using a firewall, please check that Excel is allowed to access the Internet.  If you can access http://www.GarraLix.com with your browser, your firewall is likely causing the problem.";
                RichMessageBox.Show(message);
                _logger.ErrorFormat("ProcessUnhandledException: {0}", message);
                return;
            }
            else 
            {
                try
                {
                    using (new WaitCursor())
                    {
                        // The status result is discarded; only whether the call throws matters.
                        DataStore.CheckWebServiceStatus();
                    }
                }
                catch (Exception)
                {
                    string message = "The GarraLix server is currently unavailable.  We apologize for the inconvenience.  We are working to resolve this problem.  Please try again later.";
                    RichMessageBox.Show(message);
                    return;
                }
            }
            try
            {
                _logger.Error("ProcessUnhandledException", ex);
                UnhandledExceptionDialog dialog = new UnhandledExceptionDialog();
                dialog.ShowDialog();
                if (dialog.SubmitErrorReport)
                {
                    using (new WaitCursor())
                    {
                        DataStore.ReportException(ex, null);
                    }
                }
            }
            catch(Exception ex2)
            {
                // A failure while showing or sending the report is only logged, so it does not
                // start another round of unhandled-exception handling.
                _logger.Error("Exception during ProcessUnhandledException", ex2);
            }
        }

        /// <summary>
        /// Tests only name resolution of one fixed host, not an actual connection; any exception
        /// counts as no connection.
        /// </summary>
        public static bool InternetConnectionAvailable()
        {
            try
            {
                System.Net.Dns.GetHostByName("www.copilot.com");
                return true;
            }
            catch
            {
                _logger.Debug("Internet Connection is not available");
                return false;
            }
        }
    }
}
