/*
 * Each test drives one user-facing job end to end. It builds one or more Session objects, logs new
 * accounts in through the service, then clicks GarraLix menu items or opens dialogs inside Ui.Run.
 * Ui.Run hands its answer delegates, in order, to each modal window that comes up and returns a
 * description of every window in the order shown, so a test indexes that list (seen[1], seen[3])
 * to check the message that followed a given answer. When two sessions take part, a test calls Use
 * to make one of them the logged-in user before acting as it. Parallel test execution is turned
 * off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GarraLix.Addin;
using GarraLix.Addin.GarraLixWebService;
using GarraLix.Excel9.Interop;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarraLix.Tests
{
    /// <summary>One test for each job of shared/JOBS.md, through the add-in as the host runs it.</summary>
    public class JobTests
    {
        /// <summary>Bob publishes 12.5 (format 0.00), "north", 3, 4 at the reference to the subscriber.</summary>
        private static Session publisherWithSubscriber(Session subscriber, string reference)
        {
            Session publisher = new Session();
            publisher.LogIn("Bob");
            Contact contact;
            // The subscriber becomes a contact of the publisher, and the publication below names
            // the same e-mail in its recipient list.
            publisher.Store.AddContact(subscriber.Email, out contact);
            Range range = publisher.Range(reference);
            // Row 1 holds 12.5 and "north", and row 2 holds 3 and 4. Only the top-left cell gets
            // the 0.00 format, which is the format Job06 later expects to see copied to the
            // subscriber's first cell.
            range.Value = new object[,] { { 12.5, "north" }, { 3.0, 4.0 } };
            ((Range)range.Cells[1, 1]).NumberFormat = "0.00";
            // The publication is stored under the description Sales, and that description is the
            // text the subscriber's cell comments are expected to carry.
            publisher.Store.AddPublication(range, "Sales", new System.Collections.ArrayList(new string[] { subscriber.Email }));
            return publisher;
        }

        /// <summary>
        /// The tests rely on the first row of the Subscribe list being the publication that
        /// publisherWithSubscriber just shared, so its top-left cell lands on the target cell.
        /// </summary>
        private static void subscribe(Session subscriber, string target)
        {
            // publisherWithSubscriber ends with the publisher logged in, because its LogIn calls
            // Use, so the subscriber has to be made current again before subscribing.
            subscriber.Use();
            subscriber.Select(target);
            // Selecting the row and pressing Subscribe happen in one answer because both act on
            // the same open dialog.
            subscriber.Click("Subscribe", delegate(Form dialog)
            {
                Ui.Find<ListView>(dialog, "_listviewPublications").Items[0].Selected = true;
                Ui.Press("Subscribe")(dialog);
            });
        }

        /// <summary>
        /// Creates a fake Excel install: a shell script named Excel.exe that touches a marker file,
        /// registered as the install root. The launcher's private Main is then run, and the test
        /// waits for the marker.
        /// </summary>
        [Fact]
        public void Job01_LauncherStartsTheExcelRegisteredForTheNewestVersion()
        {
            string folder = Path.Combine(Path.GetTempPath(), "garralix-launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string mark = Path.Combine(folder, "started");
            string excel = Path.Combine(folder, "Excel.exe");
            File.WriteAllText(excel, "#!/bin/sh\ntouch '" + mark + "'\n");
            // chmod makes the script runnable as a program, so this test needs a Unix-like host.
            Process.Start("chmod", "+x " + excel).WaitForExit();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Office\12.0\Excel\InstallRoot"))
            {
                // The earlier value is kept so the finally block can restore it, or delete the
                // value if there was none.
                object previous = key.GetValue("Path");
                key.SetValue("Path", folder + "/");
                try
                {
                    // Main is non-public and static. Invoke(null, null) works only because it
                    // takes no parameters.
                    typeof(GarraLix.LauncherForm).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                    // The test polls up to 100 times at 100 ms, about ten seconds, for the
                    // launched program to create the marker.
                    for (int i = 0; i < 100 && !File.Exists(mark); i++)
                        Thread.Sleep(100);
                    Assert.True(File.Exists(mark));
                }
                finally
                {
                    if (previous == null) key.DeleteValue("Path"); else key.SetValue("Path", previous);
                }
            }
        }

        /// <summary>
        /// A fresh session is not logged in, so Login is expected enabled and Logout disabled.
        /// </summary>
        [Fact]
        public void Job02_ConnectingBuildsTheMenuLoggedOut()
        {
            Session session = new Session();
            Assert.True(session.MenuItem("Login").Enabled);
            Assert.False(session.MenuItem("Logout").Enabled);
            // MenuItem throws when a caption is missing, so each loop pass already fails the test
            // for an absent item.
            foreach (string caption in new string[] { "Publish", "Subscribe", "Synchronize", "Delete", "Edit / Delete Publications", "Change Password...", "Options...", "Help", "About GarraLix" })
                Assert.NotNull(session.MenuItem(caption));
        }

        [Fact]
        public void Job03_SignUpThenLogInThroughTheDialogs()
        {
            Session session = new Session();
            // A random suffix makes the e-mail new on each run, so sign-up never meets an existing
            // account.
            string email = "carol" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // The windows come in this order. First, the dialog gets mismatched passwords and OK.
            // Second, its refusal message is closed with OK. Third, the dialog reappears and gets
            // the corrected confirmation. Fourth, the success message is closed with OK.
            List<string> seen = Ui.Run(delegate { new SignUpDialog(email).ShowDialog(); },
                Ui.Fill("Sign Up", "_txtName", "Carol", "_txtPassword", "pw1", "_txtConfirmPassword", "pw2"),
                Ui.Press("OK"),
                Ui.Fill("Sign Up", "_txtConfirmPassword", "pw1"),
                Ui.Press("OK"));
            // seen[1] is the refusal after the mismatch, and seen[3] is the message after the
            // corrected entry.
            Assert.Contains("CaSe matters", seen[1]);
            Assert.Contains("account has been created", seen[3]);

            // The first Login window gets only the e-mail, so seen[1] is the prompt for a
            // password. The dialog then reappears and is filled with the password.
            seen = session.Click("Login", Ui.Fill("Login", "_txtEmail", email), Ui.Press("OK"), Ui.Fill("Login", "_txtPassword", "pw1"));
            Assert.Contains("Please enter your password.", seen[1]);
            Assert.True(session.MenuItem("Logout").Enabled);
            Assert.False(session.MenuItem("Login").Enabled);
        }

        [Fact]
        public void Job04_LogoutAsksForALoginAgain()
        {
            Session session = new Session();
            session.LogIn("Dave");
            // Click returns the described windows, and [0] is the message shown on logout.
            Assert.Contains("You are now logged out", session.Click("Logout", Ui.Press("OK"))[0]);
            Assert.True(session.MenuItem("Login").Enabled);
            // After logout, Options is expected to open the login dialog first. describe begins
            // with the form's type name, hence StartsWith.
            Assert.StartsWith("LogInDialog", session.Click("Options...", Ui.Press("Cancel"))[0]);
        }

        [Fact]
        public void Job05_PublishNamesAndCommentsEachCell()
        {
            Session session = new Session();
            session.LogIn("Erin");
            session.Range("B2:C3").Value = new object[,] { { 1.0, 2.0 }, { 3.0, 4.0 } };
            session.Select("B2:C3");
            // Two windows are expected: the Publish dialog, filled and submitted, then one
            // follow-up window answered Yes.
            Assert.Equal(2, session.Click("Publish", Ui.Fill("Publish", "_txtDescription", "Budget"), Ui.Press("Yes")).Count);

            // Each cell gets a name of the form LIVE_CELL_PUBLICATION_<id>_<row>_<column>.
            // Splitting on '_' puts the id at index 3, after LIVE, CELL and PUBLICATION.
            string[] names = session.NamesStartingWith("LIVE_CELL_PUBLICATION_");
            Assert.Equal(4, names.Length);
            string id = names[0].Split('_')[3];
            // B3 is row 2, column 1 of B2:C3, so its name ends in _2_1 and its comment says row=2,
            // column=1.
            Assert.Contains("LIVE_CELL_PUBLICATION_" + id + "_2_1", names);
            Assert.Contains("Publication: Budget, row=2, column=1", Session.CommentOf(session.Range("B3")));
        }

        [Fact]
        public void Job05_PublishRefusesARangeOverTheCellLimit()
        {
            Session session = new Session();
            DataStore dataStore = session.LogIn("Fay");
            // A1:AN26 is 40 columns by 26 rows, 1040 cells. The store is expected to refuse it
            // with PublicationResultException and to leave no LIVE_CELL names behind.
            Assert.Throws<GarraLix.Addin.Exceptions.PublicationResultException>(delegate
            {
                dataStore.AddPublication(session.Range("A1:AN26"), "Too big", new System.Collections.ArrayList());
            });
            Assert.Empty(session.NamesStartingWith("LIVE_CELL"));
        }

        [Fact]
        public void Job06_SubscribeWritesValuesFormatsNamesAndComments()
        {
            Session subscriber = new Session();
            subscriber.LogIn("Alice");
            // The returned publisher is not needed here. The publication only has to exist on the
            // service.
            publisherWithSubscriber(subscriber, "A1:B2");

            // The 2x2 block is expected to land at D5:E6.
            subscribe(subscriber, "D5");

            // Values come back as text: 12.5 reads "12.5" and 4.0 reads "4". The 0.00 format is
            // copied to the cell as its NumberFormat.
            Assert.Equal("12.5", subscriber.Range("D5").Value);
            Assert.Equal("0.00", subscriber.Range("D5").NumberFormat);
            Assert.Equal("4", subscriber.Range("E6").Value);
            Assert.Equal(4, subscriber.NamesStartingWith("LIVE_CELL_SUBSCRIPTION_").Length);
            // Names are read in workbook order, and the fourth is expected to end in _2_2, for E6,
            // the bottom-right cell.
            Assert.EndsWith("_2_2", subscriber.NamesStartingWith("LIVE_CELL_SUBSCRIPTION_")[3]);
            // E5 is row 1, column 2 of the subscribed block.
            Assert.Contains("Subscription: Sales, row=1, column=2", Session.CommentOf(subscriber.Range("E5")));
        }

        [Fact]
        public void Job07_SynchronizeBringsAChangedValue()
        {
            Session subscriber = new Session();
            subscriber.LogIn("Alice");
            Session publisher = publisherWithSubscriber(subscriber, "A1:B2");
            subscribe(subscriber, "C3");

            // The publisher changes A1 and sends it with SynchronizeData. The subscriber's
            // Synchronize menu item then pulls it into C3, the block's top-left cell.
            publisher.Range("A1").Value = 77.0;
            publisher.Store.SynchronizeData();
            subscriber.Click("Synchronize");

            // The 77.0 written by the publisher is expected back as the text "77".
            Assert.Equal("77", subscriber.Range("C3").Value);
        }

        [Fact]
        public void Job08_DeleteRemovesSubscriptionsAndKeepsPublications()
        {
            Session session = new Session();
            session.LogIn("Gil");
            // The same session is both subscriber, at D1, and publisher of its own single cell at
            // A10.
            publisherWithSubscriber(session, "A1:B2");
            subscribe(session, "D1");
            session.Range("A10").Value = 5.0;
            session.Select("A10");
            session.Click("Publish", Ui.Fill("Publish", "_txtDescription", "Mine"), Ui.Press("Yes"));

            session.Select("A10:E10");
            // A10:E10 holds a publication, so Delete is expected to refuse with a message. D1:E2
            // covers only the subscribed block, so the second Delete proceeds; with no answers
            // given, any window it opens is closed.
            Assert.Contains("contains publications", session.Click("Delete", Ui.Press("OK"))[0]);
            session.Select("D1:E2");
            session.Click("Delete");

            Assert.Empty(session.NamesStartingWith("LIVE_CELL_SUBSCRIPTION_"));
            Assert.Null(session.Range("D1").Comment);
            // Only the A10 publication is left; the other publisher's names live in that session's
            // own workbook.
            Assert.Single(session.NamesStartingWith("LIVE_CELL_PUBLICATION_"));
        }

        [Fact]
        public void Job09_EditingADescriptionChangesItsComments()
        {
            Session session = new Session();
            session.LogIn("Hal");
            session.Range("A1").Value = 1.0;
            session.Select("A1");
            session.Click("Publish", Ui.Fill("Publish", "_txtDescription", "Old name"), Ui.Press("Yes"));

            // The list answer selects the first publication and presses Edit. The edit window is
            // filled and submitted with OK, a Yes confirms the change, and Close shuts the list.
            session.Click("Edit / Delete Publications", delegate(Form list)
            {
                Ui.Find<ListView>(list, "_listviewPublications").Items[0].Selected = true;
                Ui.Press("Edit")(list);
            }, Ui.Fill("OK", "_textDescription", "New name"), Ui.Press("Yes"), Ui.Press("Close"));

            // The comment is expected to have the description replaced, not the new one appended
            // next to the old.
            Assert.Contains("Publication: New name, row=1, column=1", Session.CommentOf(session.Range("A1")));
            Assert.DoesNotContain("Old name", Session.CommentOf(session.Range("A1")));
        }

        [Fact]
        public void Job09_DeletingAPublicationRemovesItAndTellsTheSubscriber()
        {
            Session subscriber = new Session();
            subscriber.LogIn("Ivy");
            Session publisher = publisherWithSubscriber(subscriber, "A1:B2");
            subscribe(subscriber, "A1");
            // subscribe left the subscriber logged in, so the publisher is made current before
            // deleting.
            publisher.Use();
            publisher.Click("Edit / Delete Publications", delegate(Form list)
            {
                Ui.Find<ListView>(list, "_listviewPublications").Items[0].Selected = true;
                Ui.Press("Delete")(list);
            }, Ui.Press("Yes"), Ui.Press("Close"));
            Assert.Null(publisher.Range("A1").Comment);
            Assert.Empty(publisher.NamesStartingWith("LIVE_CELL"));

            subscriber.Use();
            // The subscriber learns of the deletion only on Synchronize. The notice is closed with
            // OK, after which its names and the A1 comment are expected gone.
            List<string> seen = subscriber.Click("Synchronize", Ui.Press("OK"));

            Assert.Contains("was deleted by its publisher", seen[0]);
            Assert.Empty(subscriber.NamesStartingWith("LIVE_CELL"));
            Assert.Null(subscriber.Range("A1").Comment);
        }

        [Fact]
        public void Job10_OptionsAreSavedAndReadBack()
        {
            Session session = new Session();
            session.LogIn("Jo");
            Contact self;
            // The user adds their own e-mail as a contact, yet the Options contact list is still
            // expected to show none.
            session.Store.AddContact(session.Email, out self);
            bool before = Preferences.Instance.UpdatePublicationsOnSave;
            // The starting value of -1 makes the final assertion fail if the answer never ran.
            int listed = -1;
            session.Click("Options...", delegate(Form options)
            {
                listed = Ui.Find<ListView>(options, "_listViewContacts").Items.Count;
                CheckBox onSave = Ui.Find<CheckBox>(options, "_checkBoxUpdateOnSave");
                onSave.Checked = !onSave.Checked;
                Ui.Press("Close")(options);
            });
            // Clearing the private static _instance makes Preferences.Instance build a new object.
            // Reading the toggled value from it shows the setting was saved and loaded back, not
            // just held in memory.
            typeof(Preferences).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.Equal(!before, Preferences.Instance.UpdatePublicationsOnSave);
            Preferences.Instance.UpdatePublicationsOnSave = true;
            Preferences.Instance.Save();
            Assert.Equal(0, listed);
        }

        [Fact]
        public void Job11_ChangePasswordRefusesAWrongOneAndResetMailsANewOne()
        {
            Session session = new Session();
            session.LogIn("Kim");
            // The first entry has a wrong current password, and its refusal (seen[1]) is closed.
            // The dialog then reappears with the new-password boxes still filled, gets the right
            // current password, and its success message is seen[3].
            List<string> seen = session.Click("Change Password...",
                Ui.Fill("Change Password", "_txtCurrentPassword", "wrong", "_txtNewPassword", "new1", "_txtConfirmPassword", "new1"),
                Ui.Press("Close"),
                Ui.Fill("Change Password", "_txtCurrentPassword", Session.Password),
                Ui.Press("OK"));
            Assert.Contains("do not match", seen[1]);
            Assert.Contains("password has been changed", seen[3]);
            DataStore dataStore;
            // Logging in with new1 shows that the change reached the service.
            Assert.Equal(LoginResultCode.Success, DataStore.Login(session.Email, "new1", session.Excel, out dataStore).Result);

            Ui.Run(delegate { new ResetPasswordDialog().ShowDialog(); }, Ui.Fill("Reset Password", "_txtEmail", session.Email), Ui.Press("OK"), Ui.Press("OK"));
            // After the reset mails a new password, new1 is expected to be refused.
            Assert.Equal(LoginResultCode.PasswordDoesNotMatchEmail, DataStore.Login(session.Email, "new1", session.Excel, out dataStore).Result);
        }

        [Fact]
        public void Job12_HelpOpensWebAddressesInTheBrowserAndNothingElse()
        {
            string mark = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string browser = mark + ".sh";
            // The script writes its first argument to the mark file. Pointing BROWSER at it lets
            // the test see what Help opens.
            File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > '" + mark + "'\n");
            Process.Start("chmod", "+x " + browser).WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", browser);
            new Session().Click("Help");
            // The test waits up to about ten seconds for the script to run.
            for (int i = 0; i < 100 && !File.Exists(mark); i++)
                Thread.Sleep(100);
            Assert.Equal("http://www.garralix.com/1.8/help/", File.ReadAllText(mark).Trim());

            // LaunchBrowser is expected to throw ApplicationException for a file: address and for
            // a relative path.
            Assert.Throws<ApplicationException>(delegate { DataStore.LaunchBrowser("file:///etc/passwd"); });
            Assert.Throws<ApplicationException>(delegate { DataStore.LaunchBrowser("help/index.html"); });
        }

        [Fact]
        public void Job13_AboutShowsTheVersion()
        {
            Session session = new Session();
            // The About box's first window text is expected to include the version string the
            // store reports.
            Assert.Contains("Version " + DataStore.GetProgramVersion(), session.Click("About GarraLix", Ui.Press("OK"))[0]);
        }

        [Fact]
        public void Job14_SavingSendsPublicationDataAndOpeningFetchesSubscriptions()
        {
            Session subscriber = new Session();
            subscriber.LogIn("Lee");
            Session publisher = publisherWithSubscriber(subscriber, "A1:B2");
            subscribe(subscriber, "A1");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // Saving runs inside Ui.Run because the add-in may show questions on save. With no
            // answers given, any such window is closed.
            Ui.Run(delegate { subscriber.Excel.ActiveWorkbook.SaveAs(file); });

            publisher.Use();
            publisher.Range("B2").Value = 40.0;
            // Saving the publisher's workbook is expected to ask whether to publish current data,
            // and Yes sends the new B2 value of 40.
            List<string> asked = Ui.Run(delegate { publisher.Excel.ActiveWorkbook.SaveAs(file + ".publisher.xml"); }, Ui.Press("Yes"));
            Assert.Contains("publish your current data", asked[0]);

            subscriber.Use();
            // Opening the subscriber's saved file is expected to ask about fetching new values.
            // Yes brings 40 into B2, because the subscription starts at A1.
            List<string> seen = Ui.Run(delegate { subscriber.Excel.Workbooks.Open(file); }, Ui.Press("Yes"));
            Assert.Contains("retrieve any new subscription values", seen[0]);
            Assert.Equal("40", subscriber.Excel.ActiveSheet.get_Range("B2", Type.Missing).Value);
        }

        [Fact]
        public void Job15_AddingAContactRefusesAnUnknownEmail()
        {
            Session session = new Session();
            DataStore dataStore = session.LogIn("Max");
            string known = Session.SignUp("Ned");
            AddNewContactDlg dialog = null;
            // The first attempt with an unknown address is refused (seen[1]). The dialog then
            // reappears and is filled with the real account's e-mail.
            List<string> seen = Ui.Run(delegate { dialog = new AddNewContactDlg(dataStore); dialog.ShowDialog(); },
                Ui.Fill("Add", "_txtEmail", "nobody@example.com"), Ui.Press("OK"), Ui.Fill("Add", "_txtEmail", known));
            Assert.Contains("is not a GarraLix user", seen[1]);
            Assert.Equal("Ned", dialog.NewContact.Name);
            Assert.Contains(dialog.NewContact, dataStore.Contacts.ToArray());
        }

        [Fact]
        public void Job16_AnUnexpectedErrorIsReportedOrTheConnectionIsBlamed()
        {
            Session session = new Session();
            session.LogIn("Oz");
            // The current report count is the index at which the new report is expected.
            int reports = DataLinkWS.ErrorReports.Length;
            Exception failure = new InvalidOperationException("boom " + Guid.NewGuid());
            // The answer presses Send Error Report only on the unhandled-exception dialog, and
            // Close on any other window.
            List<string> seen = Ui.Run(delegate { ClientApplication.ProcessUnhandledException(failure); },
                delegate(Form form) { Ui.Press(form is UnhandledExceptionDialog ? "Send Error Report" : "Close")(form); });
            // The outcome depends on the machine: with a connection, a report carrying the message
            // is expected; without one, the first window is expected to blame the connection.
            if (ClientApplication.InternetConnectionAvailable())
                Assert.Contains(failure.Message, DataLinkWS.ErrorReports[reports]);
            else
                Assert.Contains("Internet connection is not working", seen[0]);

            // ReportException is called directly with no dialog, and its report is expected to be
            // the last one.
            DataStore.ReportException(failure, "while testing");
            Assert.Contains(failure.Message, DataLinkWS.ErrorReports[DataLinkWS.ErrorReports.Length - 1]);
        }
    }
}
