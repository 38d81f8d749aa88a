/*
 * Asks the user, after an unexpected error, whether to send an error report, and lets the caller
 * read the answer from SubmitErrorReport once the dialog closes. Send (or Enter) sets the flag and
 * closes with OK. Don't Send, Escape or the close box leave it false.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// Tells the user that an unexpected error happened and asks whether to send a report.
    /// </summary>
    public class UnhandledExceptionDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label _lblMessage;
        private System.Windows.Forms.Button _btnSend;
        private System.Windows.Forms.Button _btnDontSend;

        // Required designer variable
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Stays false unless _btnSend_Click runs, so every other way of closing means no report.
        /// </summary>
        private bool _submitErrorReport = false;

        public UnhandledExceptionDialog()
        {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// True once the user chose to send the report.
        /// </summary>
        public bool SubmitErrorReport
        {
            get { return _submitErrorReport; }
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UnhandledExceptionDialog));
            this._lblMessage = new System.Windows.Forms.Label();
            this._btnSend = new System.Windows.Forms.Button();
            this._btnDontSend = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // _lblMessage
            this._lblMessage.Location = new System.Drawing.Point(16, 16);
            this._lblMessage.Name = "_lblMessage";
            this._lblMessage.Size = new System.Drawing.Size(344, 56);
            this._lblMessage.TabIndex = 2;
            this._lblMessage.Text = "GarraLix has encountered an unexpected error.  Please send an error report to GarraLix so that we can fix the problem.  The report holds no data from your workbooks.";

            // _btnSend
            this._btnSend.Location = new System.Drawing.Point(152, 84);
            this._btnSend.Name = "_btnSend";
            this._btnSend.Size = new System.Drawing.Size(120, 23);
            this._btnSend.TabIndex = 0;
            this._btnSend.Text = "&Send Error Report";
            this._btnSend.Click += new System.EventHandler(this._btnSend_Click);

            // _btnDontSend
            this._btnDontSend.DialogResult = DialogResult.Cancel;
            this._btnDontSend.Location = new System.Drawing.Point(280, 84);
            this._btnDontSend.Name = "_btnDontSend";
            this._btnDontSend.Size = new System.Drawing.Size(80, 23);
            this._btnDontSend.TabIndex = 1;
            this._btnDontSend.Text = "&Don't Send";

            // UnhandledExceptionDialog
            this.AcceptButton = this._btnSend;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnDontSend;
            this.ClientSize = new System.Drawing.Size(376, 118);
            this.Controls.Add(this._btnDontSend);
            this.Controls.Add(this._btnSend);
            this.Controls.Add(this._lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnhandledExceptionDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarraLix";
            this.ResumeLayout(false);
        }
    #endregion

        private void _btnSend_Click(object sender, System.EventArgs e)
        {
            _submitErrorReport = true;
            // Setting DialogResult closes the dialog when it was shown with ShowDialog.
            DialogResult = DialogResult.OK;
        }
    }
}
