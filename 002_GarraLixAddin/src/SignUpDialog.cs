/*
 * Checks that the e-mail, name, password and confirmation are each filled in after trimming and
 * that the two passwords are identical. It then checks the web service and calls the static
 * DataStore.RegisterNewUser. The first failed check shows a message, focuses its box and returns.
 * On Success it shows a confirmation, sets the public EmailAddress field and sets DialogResult to
 * OK, which closes the form. Any other known result shows a message and keeps the form open.
 * LogInDialog opens this dialog from its sign-up link with the e-mail already typed in.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// Creates a new GarraLix account. Closes with OK only after the service has made the account;
    /// EmailAddress then holds its e-mail.
    /// </summary>
    public class SignUpDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label instructions;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox _txtEmail;
        private System.Windows.Forms.TextBox _txtName;
        private System.Windows.Forms.TextBox _txtPassword;
        private System.Windows.Forms.TextBox _txtConfirmPassword;
        private System.Windows.Forms.Button _btnSignUp;
        private System.Windows.Forms.Button _btnCancel;

        // Required designer variable
        private System.ComponentModel.Container components = null;

        // return the email of the new account
        public string EmailAddress = null;

        public SignUpDialog(string email)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // This prefills the e-mail box with the address handed over by the caller.
            _txtEmail.Text = email;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SignUpDialog));
            this.instructions = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this._txtEmail = new System.Windows.Forms.TextBox();
            this._txtName = new System.Windows.Forms.TextBox();
            this._txtPassword = new System.Windows.Forms.TextBox();
            this._txtConfirmPassword = new System.Windows.Forms.TextBox();
            this._btnSignUp = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // instructions
            this.instructions.Location = new System.Drawing.Point(16, 8);
            this.instructions.Name = "instructions";
            this.instructions.Size = new System.Drawing.Size(312, 28);
            this.instructions.TabIndex = 6;
            this.instructions.Text = "To sign up for GarraLix, enter your email, your name and the password you want to use:";

            // label1
            this.label1.Location = new System.Drawing.Point(16, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 16);
            this.label1.TabIndex = 7;
            this.label1.Text = "Email address:";

            // _txtEmail
            this._txtEmail.Location = new System.Drawing.Point(120, 40);
            this._txtEmail.Name = "_txtEmail";
            this._txtEmail.Size = new System.Drawing.Size(200, 20);
            this._txtEmail.TabIndex = 0;

            // label2
            this.label2.Location = new System.Drawing.Point(16, 74);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = "Your name:";

            // _txtName
            this._txtName.Location = new System.Drawing.Point(120, 72);
            this._txtName.Name = "_txtName";
            this._txtName.Size = new System.Drawing.Size(200, 20);
            this._txtName.TabIndex = 1;

            // label3
            this.label3.Location = new System.Drawing.Point(16, 106);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 16);
            this.label3.TabIndex = 9;
            this.label3.Text = "Password:";

            // _txtPassword
            this._txtPassword.Location = new System.Drawing.Point(120, 104);
            this._txtPassword.Name = "_txtPassword";
            this._txtPassword.PasswordChar = '*';
            this._txtPassword.Size = new System.Drawing.Size(200, 20);
            this._txtPassword.TabIndex = 2;

            // label4
            this.label4.Location = new System.Drawing.Point(16, 138);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(104, 16);
            this.label4.TabIndex = 10;
            this.label4.Text = "Confirm password:";

            // _txtConfirmPassword
            this._txtConfirmPassword.Location = new System.Drawing.Point(120, 136);
            this._txtConfirmPassword.Name = "_txtConfirmPassword";
            this._txtConfirmPassword.PasswordChar = '*';
            this._txtConfirmPassword.Size = new System.Drawing.Size(200, 20);
            this._txtConfirmPassword.TabIndex = 3;

            // _btnSignUp
            this._btnSignUp.Location = new System.Drawing.Point(164, 172);
            this._btnSignUp.Name = "_btnSignUp";
            this._btnSignUp.TabIndex = 4;
            this._btnSignUp.Text = "&Sign Up";
            this._btnSignUp.Click += new System.EventHandler(this._btnSignUp_Click);

            // _btnCancel
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(245, 172);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.TabIndex = 5;
            this._btnCancel.Text = "&Cancel";

            // SignUpDialog
            this.AcceptButton = this._btnSignUp;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(336, 206);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnSignUp);
            this.Controls.Add(this._txtConfirmPassword);
            this.Controls.Add(this.label4);
            this.Controls.Add(this._txtPassword);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._txtName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._txtEmail);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.instructions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignUpDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sign Up for GarraLix";
            this.ResumeLayout(false);
        }
    #endregion

        private void _btnSignUp_Click(object sender, System.EventArgs e)
        {
            // Every failed check or result leaves the form open so the input can be corrected.
            DialogResult = DialogResult.None;

            string email = _txtEmail.Text.Trim();
            string name = _txtName.Text.Trim();
            // Trimmed like the passwords of the change password dialog.
            string password = _txtPassword.Text.Trim();
            string confirmPassword = _txtConfirmPassword.Text.Trim();

            // The checks run in tab order and stop at the first failure, so with the name missing
            // the name message shows even if the passwords differ.
            if (Utility.IsNullOrEmpty(email))
            {
                MessageBox.Show("Please enter your email.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtEmail.Focus();
                return;
            }

            if (Utility.IsNullOrEmpty(name))
            {
                MessageBox.Show("Please enter your name.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtName.Focus();
                return;
            }

            if (Utility.IsNullOrEmpty(password))
            {
                MessageBox.Show("Please enter a password.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtPassword.Focus();
                return;
            }

            if (Utility.IsNullOrEmpty(confirmPassword))
            {
                MessageBox.Show("Please confirm your password.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtConfirmPassword.Focus();
                return;
            }

            // This is an ordinal, case-sensitive comparison of the trimmed values: "Abc " and
            // "Abc" match, while "abc" and "Abc" do not.
            if (password != confirmPassword)
            {
                MessageBox.Show("You must enter the same password in both boxes, and CaSe matters.  This ensures that you typed it correctly.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtConfirmPassword.Focus();
                return;
            }

            GarraLixWebService.RegisterNewUserResult result;
            try
            {
                // A false result returns before registration and leaves the form open.
                if (!ClientApplication.CheckWebServiceVersionAndAvailability())
                    return;
                // RegisterNewUser is called on the class, so no DataStore instance is needed, and
                // the using block removes the WaitCursor even if the call throws.
                using (new WaitCursor())
                    result = DataStore.RegisterNewUser(email, name, password);
            }
            catch (Exception ex)
            {
                ClientApplication.ProcessUnhandledException(ex);
                return;
            }

            switch (result)
            {
                case GarraLixWebService.RegisterNewUserResult.Success:
                    // This box passes the form as its owner, unlike the error boxes, and it
                    // appears before the dialog closes.
                    MessageBox.Show(this, "Your GarraLix account has been created.  You can now log in with your email and password.",
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // This is set only here, so a caller that gets OK always finds the registered
                    // address.
                    EmailAddress = email;
                    DialogResult = DialogResult.OK;
                    break;

                case GarraLixWebService.RegisterNewUserResult.EmailIsNotAValidEmail:
                    MessageBox.Show(String.Format("{0} is not a valid email address. It should look something like JohnSmith@mail.com", email),
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case GarraLixWebService.RegisterNewUserResult.EmailIsAlreadyRegistered:
                    MessageBox.Show("This email address already has a GarraLix account, did you forget your password?",
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                // An unknown result is thrown outside the try block, so it leaves the click
                // handler.
                default:
                    throw new ApplicationException("Unknown RegisterNewUserResult " + result.ToString());
            }
        }
    }
}
