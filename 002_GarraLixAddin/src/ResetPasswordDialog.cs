/*
 * A modal form that takes an email address, asks the server to reset that account's password, and
 * reports the result in message boxes. The click handler does a local empty check, then a service
 * availability check, then the server call. Only a successful reset logs out the current user,
 * stores the address in EmailAddress and sets DialogResult to OK, which closes the form. Every
 * other path leaves DialogResult at None, so the dialog stays open and the user can retry.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    public class ResetPasswordDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button _btnResetPassword;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.TextBox _txtEmail;

        // Required designer variable
        private System.ComponentModel.Container components = null;

        // return the email that was used in the password reset form
        public string EmailAddress = null;

        public ResetPasswordDialog()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ResetPasswordDialog));
            this.label1 = new System.Windows.Forms.Label();
            this._txtEmail = new System.Windows.Forms.TextBox();
            this._btnResetPassword = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // label1
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(288, 32);
            this.label1.TabIndex = 0;
            this.label1.Text = "Enter the email registered with GarraLix to have a new password mailed to you:";

            // _txtEmail
            this._txtEmail.Location = new System.Drawing.Point(8, 40);
            this._txtEmail.Name = "_txtEmail";
            this._txtEmail.Size = new System.Drawing.Size(296, 20);
            this._txtEmail.TabIndex = 1;
            this._txtEmail.Text = "";

            // _btnResetPassword
            this._btnResetPassword.Location = new System.Drawing.Point(112, 80);
            this._btnResetPassword.Name = "_btnResetPassword";
            this._btnResetPassword.Size = new System.Drawing.Size(112, 23);
            this._btnResetPassword.TabIndex = 2;
            this._btnResetPassword.Text = "&Reset Password";
            this._btnResetPassword.Click += new System.EventHandler(this._btnResetPassword_Click);

            // _btnCancel
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(232, 80);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "&Cancel";

            // ResetPasswordDialog
            this.AcceptButton = this._btnResetPassword;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 110);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnResetPassword);
            this.Controls.Add(this._txtEmail);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResetPasswordDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Reset Your GarraLix Password";
            this.ResumeLayout(false);

        }
    #endregion

        private void _btnResetPassword_Click(object sender, System.EventArgs e)
        {
            // Starting from None keeps the form open on every early return below, including the
            // failed availability check and the caught exception.
            DialogResult = DialogResult.None;

            string email = _txtEmail.Text;
            // Only emptiness is checked here. The server judges the format and answers with
            // EmailIsNotAValidEmail.
            if (Utility.IsNullOrEmpty(email))
            {
                MessageBox.Show("Please enter your email address. It should look something like JohnSmith@mail.com.",
                    "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.None;
                return;
            }

            // Server will cause password to be mailed.
            GarraLixWebService.ResetPasswordResult result;
            try
            {
                // If the service is unavailable, the handler returns without its own message and
                // the dialog stays open.
                if (!ClientApplication.CheckWebServiceVersionAndAvailability())
                    return;
                // The wait cursor covers only the server call and is disposed even if the call
                // throws.
                using (new WaitCursor())
                    result = DataStore.ResetPassword(email);
            }
            catch (Exception ex)
            {
                // Logs the exception.
                ClientApplication.ProcessUnhandledException(ex);
                // After logging, the dialog stays open with DialogResult None so the user can try
                // again.
                return;
            }

            string msg;
            switch (result)
            {
                case GarraLixWebService.ResetPasswordResult.Success:
                    msg = String.Format("Your password has been reset and your new password has been sent to '{0}'.  If you do not receive your new password within five minutes, please check your Spam or Bulk Email folder.  If you are still having trouble, please contact {1}",
                                        email, DataStore.SupportEmail);

                    MessageBox.Show(this, msg, "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The current user is logged out before EmailAddress is set. The caller can
                    // read EmailAddress only after an OK result.
                    ClientApplication.LogoutCurrentUser();
                    EmailAddress = email;
                    // Setting OK on a modally shown form closes it and returns OK from ShowDialog.
                    DialogResult = DialogResult.OK;
                    break;

                case GarraLixWebService.ResetPasswordResult.EmailIsNotRegistered:
                    MessageBox.Show(this, "This email address is not associated with a GarraLix account, do you need to sign up?",
                                    "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                    break;

                case GarraLixWebService.ResetPasswordResult.EmailIsNotAValidEmail:
                    MessageBox.Show(String.Format("{0} is not a valid email address. It should look something like JohnSmith@mail.com", email),
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    DialogResult = DialogResult.None;
                    break;

                default:
                    // Any result this switch does not handle throws out of the click handler
                    // instead of leaving the dialog in an undefined state.
                    throw new ApplicationException("Unknown ResetPasswordResult " + result.ToString());
            }
        }
    }
}
