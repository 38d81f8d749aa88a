/*
 * Collects an e-mail address, trims it and asks the shared DataStore to add that person as a
 * contact. An empty entry or a rejection reported by the service shows a message and keeps the
 * form open. Only the Success result sets DialogResult to OK, which closes the modal form, and the
 * caller then reads NewContact. An exception from the call goes to
 * ClientApplication.ProcessUnhandledException, and the handler returns with DialogResult still
 * None.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// Adds a GarraLix user to the current user's contacts. Closes with OK only when the service
    /// accepted the contact; NewContact then holds it.
    /// </summary>
    public class AddNewContactDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox _txtEmail;
        private System.Windows.Forms.Button _btnAdd;
        private System.Windows.Forms.Button _btnCancel;

        // Required designer variable
        private System.ComponentModel.Container components = null;

        private DataStore _dataStore;
        /// <summary>
        /// This is filled through the out parameter of DataStore.AddContact on each attempt and is
        /// null before the first one.
        /// </summary>
        private Contact _newContact = null;

        public AddNewContactDlg(DataStore dataStore)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            _dataStore = dataStore;
        }

        /// <summary>
        /// Read this only after ShowDialog has returned OK; after a rejected attempt it holds
        /// whatever AddContact gave back.
        /// </summary>
        public Contact NewContact
        {
            get { return _newContact; }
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddNewContactDlg));
            this.label1 = new System.Windows.Forms.Label();
            this._txtEmail = new System.Windows.Forms.TextBox();
            this._btnAdd = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // label1
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(296, 32);
            this.label1.TabIndex = 3;
            this.label1.Text = "Enter the email address of the GarraLix user you want to add as a contact:";

            // _txtEmail
            this._txtEmail.Location = new System.Drawing.Point(8, 40);
            this._txtEmail.Name = "_txtEmail";
            this._txtEmail.Size = new System.Drawing.Size(296, 20);
            this._txtEmail.TabIndex = 0;
            this._txtEmail.Text = "";

            // _btnAdd
            this._btnAdd.Location = new System.Drawing.Point(148, 76);
            this._btnAdd.Name = "_btnAdd";
            this._btnAdd.TabIndex = 1;
            this._btnAdd.Text = "&Add";
            this._btnAdd.Click += new System.EventHandler(this._btnAdd_Click);

            // _btnCancel
            this._btnCancel.DialogResult = DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(229, 76);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.TabIndex = 2;
            this._btnCancel.Text = "&Cancel";

            // AddNewContactDlg
            this.AcceptButton = this._btnAdd;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(312, 108);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnAdd);
            this.Controls.Add(this._txtEmail);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddNewContactDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add New Contact";
            this.ResumeLayout(false);
        }
    #endregion

        private void _btnAdd_Click(object sender, System.EventArgs e)
        {
            // Every early return and every non-Success case leaves this at None, so the form stays
            // open for the user to correct the address.
            DialogResult = DialogResult.None;

            string email = _txtEmail.Text.Trim();
            if (Utility.IsNullOrEmpty(email))
            {
                MessageBox.Show("Please enter the email address of your contact.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                _txtEmail.Focus();
                return;
            }

            GarraLixWebService.AddContactResult result;
            try
            {
                // The using block disposes the WaitCursor whether AddContact returns or throws.
                using (new WaitCursor())
                    result = _dataStore.AddContact(email, out _newContact);
            }
            catch (Exception ex)
            {
                ClientApplication.ProcessUnhandledException(ex);
                return;
            }

            switch (result)
            {
                case GarraLixWebService.AddContactResult.Success:
                    DialogResult = DialogResult.OK;
                    break;

                case GarraLixWebService.AddContactResult.EmailIsNotAValidEmail:
                    MessageBox.Show(String.Format("{0} is not a valid email address. It should look something like JohnSmith@mail.com", email),
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case GarraLixWebService.AddContactResult.EmailIsNotRegistered:
                    MessageBox.Show(String.Format("{0} is not a GarraLix user yet.  Ask your contact to sign up, then add them again.", email),
                        "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                // An unknown result is thrown, not shown, and the throw lies outside the try
                // block, so it leaves the click handler.
                default:
                    throw new ApplicationException("Unknown AddContactResult " + result.ToString());
            }
        }
    }
}
