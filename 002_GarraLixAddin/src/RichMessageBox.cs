/*
 * A modal message dialog that shows a read-only message as rich text or plain text, with a Close
 * button and a "Need Help?" link. The static Show method builds, shows and disposes the form in
 * one call. The constructor only checks and stores the message, and the Load handler puts it into
 * the text box. Both the help link and links clicked inside the message open a browser through
 * DataStore.LaunchBrowser.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// Differs from the normal message box in that it sports a "need help?" link.
    /// </summary>
    public class RichMessageBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.RichTextBox _richTextBox;
        private System.Windows.Forms.Button _btnClose;
        private System.Windows.Forms.LinkLabel _linkHelp;
        private string _richTextMessage;

        /// <summary>
        /// Blocks until the user closes the dialog, then disposes the form.
        /// </summary>
        public static void Show(string richTextMessage)
        {
            using (RichMessageBox box = new RichMessageBox(richTextMessage))
            {
                box.ShowDialog();
            }
        }
        
        // Required designer variable
        private System.ComponentModel.Container components = null;

        public RichMessageBox(string richTextMessage)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // Null or empty messages are rejected up front, so the StartsWith call in the Load
            // handler always has a string to test.
            Utility.Verify(!Utility.IsNullOrEmpty(richTextMessage), "richTextMessage cannot be null or empty");
            _richTextMessage = richTextMessage;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RichMessageBox));
            this._richTextBox = new System.Windows.Forms.RichTextBox();
            this._btnClose = new System.Windows.Forms.Button();
            this._linkHelp = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            
            // _richTextBox
            this._richTextBox.BackColor = System.Drawing.SystemColors.Control;
            this._richTextBox.BorderStyle = BorderStyle.FixedSingle;
            this._richTextBox.Location = new Point(8, 8);
            this._richTextBox.Name = "_richTextBox";
            this._richTextBox.ReadOnly = true;
            this._richTextBox.Size = new Size(488, 88);
            this._richTextBox.TabIndex = 0;
            this._richTextBox.Text = "";
            this._richTextBox.LinkClicked += new LinkClickedEventHandler(_richTextBox_LinkClicked);
            
            // _btnClose
            this._btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnClose.Location = new System.Drawing.Point(416, 104);
            this._btnClose.Name = "_btnClose";
            this._btnClose.Size = new System.Drawing.Size(80, 23);
            this._btnClose.TabIndex = 1;
            this._btnClose.Text = "&Close";

            // _linkHelp
            this._linkHelp.Location = new System.Drawing.Point(8, 112);
            this._linkHelp.Name = "_linkHelp";
            this._linkHelp.Size = new System.Drawing.Size(88, 16);
            this._linkHelp.TabIndex = 2;
            this._linkHelp.TabStop = true;
            this._linkHelp.Text = "Need Help?";
            _linkHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(linkHelp_LinkClicked);

            // RichMessageBox
            this.AcceptButton = this._btnClose;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnClose;
            this.ClientSize = new System.Drawing.Size(506, 136);
            this.Controls.Add(_linkHelp);
            this.Controls.Add(this._btnClose);
            this.Controls.Add(this._richTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RichMessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarraLix";
            this.Load += new System.EventHandler(this.RichMessageBox_Load);
            this.ResumeLayout(false);
        }
    #endregion

        private void linkHelp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Always opens the fixed support address, whatever the message says.
            DataStore.LaunchBrowser(DataStore.SupportURL);
        }

        private void RichMessageBox_Load(object sender, System.EventArgs e)
        {
            // Rich text is rendered; any other string appears as plain text. URLs in it are
            // detected by the RichTextBox and raise LinkClicked.
            if (_richTextMessage.StartsWith(@"{\rtf"))
            {
                _richTextBox.Rtf = _richTextMessage;
            }
            else
            {
                _richTextBox.Text = _richTextMessage;
            }
        }

        private void _richTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Opens the exact link text the user clicked inside the message.
            DataStore.LaunchBrowser(e.LinkText);
        }
    }
}
