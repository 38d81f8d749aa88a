/*
 * Windows Forms dialog that collects an email, the current password and a new password typed
 * twice, checks them locally and then asks DataStore to change the password through the web
 * service. The constructor takes a DataStore whose user email is copied into the email box on
 * load. The change button handler validates in a fixed order and stops at the first problem,
 * showing a message and focusing the box at fault. It then logs, checks the service and turns each
 * server result into a message. After the dialog closes, callers read ChangedPassword, which is
 * true only when the server reported Success.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
	public class ChangePasswordDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button _btnChangePassword;
		private System.Windows.Forms.Button _btnCancel;
		private LinkLabel _linkResetPassword;
		private Label label2;
		private Label label1;
		private Label instructions;
		private TextBox _txtCurrentPassword;
		private TextBox _txtEmail;
		private TextBox _txtNewPassword;
		private Label label3;
		private Label label4;
		private TextBox _txtConfirmPassword;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Reset to false at the start of every click and set true only in the Success branch, so a
		/// failed retry after an earlier attempt still reads false.
		/// </summary>
		private bool _changedPassword = false;
		/// <summary>
		/// Used only in the Load handler to prefill the email; when null, the email box starts
		/// empty.
		/// </summary>
		private DataStore _dataStore;

		public ChangePasswordDialog(DataStore dataStore)
		{
			InitializeComponent();

			_dataStore = dataStore;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChangePasswordDialog));
			this._btnChangePassword = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._linkResetPassword = new System.Windows.Forms.LinkLabel();
			this._txtCurrentPassword = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this._txtEmail = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.instructions = new System.Windows.Forms.Label();
			this._txtNewPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this._txtConfirmPassword = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _btnChangePassword
			// 
			this._btnChangePassword.Location = new System.Drawing.Point(160, 184);
			this._btnChangePassword.Name = "_btnChangePassword";
			this._btnChangePassword.Size = new System.Drawing.Size(120, 23);
			this._btnChangePassword.TabIndex = 4;
			this._btnChangePassword.Text = "Change Password";
			this._btnChangePassword.Click += new System.EventHandler(this._btnChangePassword_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Location = new System.Drawing.Point(288, 184);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 5;
			this._btnCancel.Text = "&Cancel";
			// 
			// _linkResetPassword
			// 
			this._linkResetPassword.AutoSize = true;
			this._linkResetPassword.Location = new System.Drawing.Point(16, 184);
			this._linkResetPassword.Name = "_linkResetPassword";
			this._linkResetPassword.Size = new System.Drawing.Size(120, 16);
			this._linkResetPassword.TabIndex = 14;
			this._linkResetPassword.TabStop = true;
			this._linkResetPassword.Text = "Forgot your password?";
			this._linkResetPassword.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._linkResetPassword_LinkClicked);
			// 
			// _txtCurrentPassword
			// 
			this._txtCurrentPassword.Location = new System.Drawing.Point(112, 72);
			this._txtCurrentPassword.Name = "_txtCurrentPassword";
			this._txtCurrentPassword.PasswordChar = '*';
			this._txtCurrentPassword.Size = new System.Drawing.Size(136, 20);
			this._txtCurrentPassword.TabIndex = 1;
			this._txtCurrentPassword.Text = "";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 74);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(98, 16);
			this.label2.TabIndex = 12;
			this.label2.Text = "Current Password:";
			// 
			// _txtEmail
			// 
			this._txtEmail.Location = new System.Drawing.Point(112, 40);
			this._txtEmail.Name = "_txtEmail";
			this._txtEmail.Size = new System.Drawing.Size(136, 20);
			this._txtEmail.TabIndex = 0;
			this._txtEmail.Text = "";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(32, 42);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(79, 16);
			this.label1.TabIndex = 10;
			this.label1.Text = "Email address:";
			// 
			// instructions
			// 
			this.instructions.Location = new System.Drawing.Point(16, 8);
			this.instructions.Name = "instructions";
			this.instructions.Size = new System.Drawing.Size(336, 28);
			this.instructions.TabIndex = 13;
			this.instructions.Text = "To change your GarraLix password, enter your email, your current password an" +
				"d your new password:";
			// 
			// _txtNewPassword
			// 
			this._txtNewPassword.Location = new System.Drawing.Point(112, 104);
			this._txtNewPassword.Name = "_txtNewPassword";
			this._txtNewPassword.PasswordChar = '*';
			this._txtNewPassword.Size = new System.Drawing.Size(136, 20);
			this._txtNewPassword.TabIndex = 2;
			this._txtNewPassword.Text = "";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(24, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(83, 16);
			this.label3.TabIndex = 16;
			this.label3.Text = "New Password:";
			// 
			// _txtConfirmPassword
			// 
			this._txtConfirmPassword.Location = new System.Drawing.Point(112, 136);
			this._txtConfirmPassword.Name = "_txtConfirmPassword";
			this._txtConfirmPassword.PasswordChar = '*';
			this._txtConfirmPassword.Size = new System.Drawing.Size(136, 20);
			this._txtConfirmPassword.TabIndex = 3;
			this._txtConfirmPassword.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(32, 134);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 24);
			this.label4.TabIndex = 18;
			this.label4.Text = "Confirm New Password:";
			// 
			// ChangePasswordDialog
			// 
			this.AcceptButton = this._btnChangePassword;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(370, 216);
			this.Controls.Add(this._txtConfirmPassword);
			this.Controls.Add(this.label4);
			this.Controls.Add(this._txtNewPassword);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._linkResetPassword);
			this.Controls.Add(this._txtCurrentPassword);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._txtEmail);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.instructions);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnChangePassword);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangePasswordDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "GarraLix";
			this.Load += new System.EventHandler(this.ChangePasswordDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the reset dialog modally. On OK it clears only the new and confirm boxes, leaving
		/// the email and current password as typed.
		/// </summary>
		private void _linkResetPassword_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			ResetPasswordDialog dialog = new ResetPasswordDialog();
			if (dialog.ShowDialog() == DialogResult.OK) 
			{
				_txtNewPassword.Text = string.Empty;
				_txtConfirmPassword.Text = string.Empty;
			}
		}

		public bool ChangedPassword
		{
			get { return _changedPassword; }
		}

		private void _btnChangePassword_Click(object sender, System.EventArgs e)
		{
			_changedPassword = false;
			// Resetting to None keeps the form open after any validation failure or server error;
			// only the Success branch sets OK.
			this.DialogResult = DialogResult.None;
			// All four inputs are trimmed, so leading and trailing spaces are dropped before the
			// checks and before the values are sent to the server.
			string email = _txtEmail.Text.Trim();
			string currentPassword = _txtCurrentPassword.Text.Trim();
			string newPassword = _txtNewPassword.Text.Trim();
			string confirmNewPassword = _txtConfirmPassword.Text.Trim();

			if (Utility.IsNullOrEmpty(email))
			{
				MessageBox.Show("Please enter your email.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				_txtEmail.Focus();
				return;
			}

			if (Utility.IsNullOrEmpty(currentPassword))
			{
				MessageBox.Show("Please enter your current password.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				_txtCurrentPassword.Focus();
				return;
			}

			if (Utility.IsNullOrEmpty(newPassword))
			{
				MessageBox.Show("Please enter your new password.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				_txtNewPassword.Focus();
				return;
			}

			if (Utility.IsNullOrEmpty(confirmNewPassword))
			{
				MessageBox.Show("Please confirm your new password.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				_txtConfirmPassword.Focus();
				return;
			}

			// Ordinal string comparison, so "Abc" and "abc" count as different, as the message
			// says.
			if (newPassword != confirmNewPassword)
			{
				MessageBox.Show("You must enter the same password in both boxes, and CaSe matters.  This ensures that you typed it correctly.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				_txtConfirmPassword.Select();
				_txtConfirmPassword.Focus();
				return;
			}

			// Compared after trimming, so " secret" and "secret" count as the same password here.
			if (newPassword == currentPassword)
			{
				MessageBox.Show("Your new password is the same as your current password.  To change your password, you must choose a new password.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				_txtNewPassword.Select();
				_txtNewPassword.Focus();
				return;
			}

			const string beginChangePasswordMessage = "Begin Change Password:"; 
			const string beginChangePasswordVerboseMessage = beginChangePasswordMessage + " client email={0}"; 
			ClientApplication.Instance.Log.Info(string.Format(beginChangePasswordVerboseMessage, email));

			const string endChangePasswordMessage = "End Change Password";
			const string endChangePasswordVeboseMessage = endChangePasswordMessage + " server result {0} exception={1} result message={2}";
			GarraLix.Addin.GarraLixWebService.ChangePasswordResult result;
			try
			{
				// When the check fails, only the short end message is logged and the dialog stays
				// open with ChangedPassword false.
				if (!ClientApplication.CheckWebServiceVersionAndAvailability())
				{
					ClientApplication.Instance.Log.Info(endChangePasswordMessage);
					return;
				}

				// The using block restores the cursor even when ChangePassword throws into the
				// catch below.
				using (new WaitCursor())
				{
					result = DataStore.ChangePassword(email, currentPassword, newPassword);
				}
			}
			catch (Exception exception)
			{
				// The exception goes to the shared handler and is logged. The dialog then stays
				// open so the user can retry.
				ClientApplication.ProcessUnhandledException(exception);
				ClientApplication.Instance.Log.Info(string.Format(endChangePasswordVeboseMessage, "exception", exception, "no message"));
				return;
			}

			// Each known failure shows a message and leaves DialogResult at None, so the user can
			// correct the input and click again.
			switch (result) 
			{
				case GarraLixWebService.ChangePasswordResult.Success:
					_changedPassword = true;
					this.DialogResult = DialogResult.OK;
					ClientApplication.Instance.Log.Info(string.Format(endChangePasswordVeboseMessage, result.ToString(), "no exception", "no message"));
					break;

				case GarraLixWebService.ChangePasswordResult.EmailIsNotAValidEmail:
					RichMessageBox.Show(string.Format("{0} is not a valid email address. It should look something like JohnSmith@mail.com", email));
					ClientApplication.Instance.Log.Info(string.Format(endChangePasswordVeboseMessage, result.ToString(), "no exception", "no message"));
					break;

				case GarraLixWebService.ChangePasswordResult.PasswordDoesNotMatchEmail:
					RichMessageBox.Show("The email and password do not match, did you forget your password?");
					ClientApplication.Instance.Log.Info(string.Format(endChangePasswordVeboseMessage, result.ToString(), "no exception", "no message"));
					break;

				case GarraLixWebService.ChangePasswordResult.EmailIsNotRegistered:
					RichMessageBox.Show("This email address is not associated with a GarraLix account, do you need to sign up?");
					ClientApplication.Instance.Log.Info(string.Format(endChangePasswordVeboseMessage, result.ToString(), "no exception", "no message"));
					break;

				case GarraLixWebService.ChangePasswordResult.AccountIsLocked:
					RichMessageBox.Show(string.Format("The account associated with the {0} email has been locked.  Please contact customer support at {1} to reset your password.", email , "mailto:" +  DataStore.SupportEmail));
					ClientApplication.Instance.Log.Info(string.Format(endChangePasswordVeboseMessage, result.ToString(), "no exception", "no message"));
					break;

				// A result value not handled above is logged first and then thrown out of the
				// click handler as an ApplicationException.
				default:
					ClientApplication.Instance.Log.Info(string.Format(endChangePasswordVeboseMessage, result.ToString(), "error - cannot log exception", "no message"));
					throw new ApplicationException("Unknown ChangePasswordResult " + result.ToString());
			}
		}

		/// <summary>
		/// Runs once when the form loads. With a data store present, the email is filled in and
		/// focus moves straight to the current password box.
		/// </summary>
		private void ChangePasswordDialog_Load(object sender, System.EventArgs e)
		{
			if (_dataStore != null)
			{
				_txtEmail.Text = _dataStore.User.Email;
				_txtCurrentPassword.Select();
				_txtCurrentPassword.Focus();
			}
		}
	}
}
