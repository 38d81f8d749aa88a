/*
 * Collects an e-mail and a password and checks that both are filled in. It then checks the web
 * service through ClientApplication and calls the static DataStore.Login, which returns the
 * session through an out parameter. Only LoginResultCode.Success sets DialogResult to OK and
 * closes the form; every other outcome shows a message and keeps the form open for another try.
 * The two links open the reset-password and sign-up dialogs modally. When either ends with OK, the
 * e-mail it returns is copied into this form and the password box is cleared.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Excel = GarraLix.Excel9.Interop;

namespace GarraLix.Addin
{
    /// <summary>
    /// Asks for the user's e-mail and password and logs in through the web service. It closes with
    /// OK only after a successful login; DataStore then holds the logged-in session.
    /// </summary>
    public class LogInDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label instructions;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox _txtEmail;
        private System.Windows.Forms.TextBox _txtPassword;
        private System.Windows.Forms.LinkLabel _linkResetPassword;
        private System.Windows.Forms.LinkLabel _linkSignUp;
        private System.Windows.Forms.Button _btnLogin;
        private System.Windows.Forms.Button _btnCancel;

        // Required designer variable
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// This is kept only to pass to DataStore.Login on each attempt.
        /// </summary>
        private Excel.Application _excelApplication;
        private DataStore _dataStore = null;

        public LogInDialog(string email, Excel.Application excelApplication)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            _excelApplication = excelApplication;
            // This prefills the e-mail box with the caller's address so the user usually types
            // only the password.
            _txtEmail.Text = email;
        }

        /// <summary>
        /// The logged-in session; null until the dialog closes with OK.
        /// </summary>
        public DataStore DataStore
        {
            get { return _dataStore; }
        }

        // Cleanup any resources being used
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    #region Windows Form Designer generated code
        // Required method for Designer support - do not modify the contents of this method with the code editor
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LogInDialog));
            this.instructions = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._txtEmail = new System.Windows.Forms.TextBox();
            this._txtPassword = new System.Windows.Forms.TextBox();
            this._linkResetPassword = new System.Windows.Forms.LinkLabel();
            this._linkSignUp = new System.Windows.Forms.LinkLabel();
            this._btnLogin = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // instructions
            this.instructions.Location = new System.Drawing.Point(16, 8);
            this.instructions.Name = "instructions";
            this.instructions.Size = new System.Drawing.Size(312, 28);
            this.instructions.TabIndex = 7;
            this.instructions.Text = "Log in to GarraLix with your email address and password:";

            // label1
            this.label1.Location = new System.Drawing.Point(16, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 16);
            this.label1.TabIndex = 8;
            this.label1.Text = "Email address:";

            // _txtEmail
            this._txtEmail.Location = new System.Drawing.Point(112, 40);
            this._txtEmail.Name = "_txtEmail";
            this._txtEmail.Size = new System.Drawing.Size(200, 20);
            this._txtEmail.TabIndex = 0;
            this._txtEmail.Text = "";

            // label2
            this.label2.Location = new System.Drawing.Point(16, 74);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 16);
            this.label2.TabIndex = 9;
            this.label2.Text = "Password:";

            // _txtPassword
            this._txtPassword.Location = new System.Drawing.Point(112, 72);
            this._txtPassword.Name = "_txtPassword";
            this._txtPassword.PasswordChar = '*';
            this._txtPassword.Size = new System.Drawing.Size(200, 20);
            this._txtPassword.TabIndex = 1;
            this._txtPassword.Text = "";

            // _linkResetPassword
            this._linkResetPassword.Location = new System.Drawing.Point(112, 100);
            this._linkResetPassword.Name = "_linkResetPassword";
            this._linkResetPassword.Size = new System.Drawing.Size(136, 16);
            this._linkResetPassword.TabIndex = 4;
            this._linkResetPassword.TabStop = true;
            this._linkResetPassword.Text = "Forgot your password?";
            this._linkResetPassword.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._linkResetPassword_LinkClicked);

            // _linkSignUp
            this._linkSignUp.Location = new System.Drawing.Point(16, 140);
            this._linkSignUp.Name = "_linkSignUp";
            this._linkSignUp.Size = new System.Drawing.Size(120, 16);
            this._linkSignUp.TabIndex = 5;
            this._linkSignUp.TabStop = true;
            this._linkSignUp.Text = "New user? Sign up";
            this._linkSignUp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._linkSignUp_LinkClicked);

            // _btnLogin
            this._btnLogin.Location = new System.Drawing.Point(160, 136);
            this._btnLogin.Name = "_btnLogin";
            this._btnLogin.TabIndex = 2;
            this._btnLogin.Text = "&Login";
            this._btnLogin.Click += new System.EventHandler(this._btnLogin_Click);

            // _btnCancel
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(240, 136);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "&Cancel";

            // LogInDialog
            this.AcceptButton = this._btnLogin;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(330, 172);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnLogin);
            this.Controls.Add(this._linkSignUp);
            this.Controls.Add(this._linkResetPassword);
            this.Controls.Add(this._txtPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._txtEmail);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.instructions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogInDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarraLix Login";
            this.ResumeLayout(false);
        }
    #endregion

        private void _btnLogin_Click(object sender, System.EventArgs e)
        {
            // The dialog closes only when the Success case sets OK.
            DialogResult = DialogResult.None;

            string email = _txtEmail.Text.Trim();
            // Unlike the e-mail, the password is taken exactly as typed, without trimming.
            string password = _txtPassword.Text;

            if (Utility.IsNullOrEmpty(email))
            {
                MessageBox.Show("Please enter your email.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtEmail.Focus();
                return;
            }

            if (Utility.IsNullOrEmpty(password))
            {
                MessageBox.Show("Please enter your password.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtPassword.Focus();
                return;
            }

            GarraLixWebService.LoginResult result;
            try
            {
                // A false result returns before Login is called and leaves the form open.
                if (!ClientApplication.CheckWebServiceVersionAndAvailability())
                    return;
                // Login fills _dataStore through its out parameter, and the DataStore property
                // exposes that value; the using block removes the WaitCursor even if Login throws.
                using (new WaitCursor())
                    result = DataStore.Login(email, password, _excelApplication, out _dataStore);
            }
            catch (Exception ex)
            {
                ClientApplication.ProcessUnhandledException(ex);
                return;
            }

            switch (result.Result)
            {
                case GarraLixWebService.LoginResultCode.Success:
                    DialogResult = DialogResult.OK;
                    break;

                case GarraLixWebService.LoginResultCode.EmailIsNotAValidEmail:
                    MessageBox.Show(String.Format("{0} is not a valid email address. It should look something like JohnSmith@mail.com", email),
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case GarraLixWebService.LoginResultCode.EmailIsNotRegistered:
                    MessageBox.Show("This email address is not associated with a GarraLix account, do you need to sign up?",
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                // Only this case clears the password box and focuses it; the other failures keep
                // both entries for editing.
                case GarraLixWebService.LoginResultCode.PasswordDoesNotMatchEmail:
                    MessageBox.Show("The email and password do not match, did you forget your password?",
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _txtPassword.Text = string.Empty;
                    _txtPassword.Focus();
                    break;

                // An unknown code is thrown outside the try block, so it leaves the click handler
                // instead of being passed to ProcessUnhandledException.
                default:
                    throw new ApplicationException("Unknown LoginResultCode " + result.Result.ToString());
            }
        }

        private void _linkResetPassword_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The new password arrives by mail, so only the e-mail is taken over.
            ResetPasswordDialog dialog = new ResetPasswordDialog();
            // Cancel in the reset dialog leaves both boxes as they were.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                _txtEmail.Text = dialog.EmailAddress;
                _txtPassword.Text = string.Empty;
                _txtPassword.Focus();
            }
        }

        private void _linkSignUp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The current e-mail, trimmed, seeds the sign-up form. On OK, EmailAddress holds the
            // address that SignUpDialog registered, which it sets only on success.
            SignUpDialog dialog = new SignUpDialog(_txtEmail.Text.Trim());
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                _txtEmail.Text = dialog.EmailAddress;
                _txtPassword.Text = string.Empty;
                _txtPassword.Focus();
            }
        }
    }
}
