/*
 * Builds a fixed-size About dialog whose product label comes from the designer code and whose
 * version and support lines are filled in by the constructor. The single OK button is both the
 * accept and the cancel button, so Enter, Escape and a click all close the dialog with OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// Shows the product, its version and where to get support.
    /// </summary>
    public class AboutBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label _lblProduct;
        private System.Windows.Forms.Label _lblVersion;
        private System.Windows.Forms.Label _lblSupport;
        private System.Windows.Forms.Button _btnOK;

        // Required designer variable
        private System.ComponentModel.Container components = null;

        public AboutBox(string supportEmail)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // This must follow InitializeComponent, since the label fields are null until it runs;
            // a null supportEmail still shows "Support: " because string concatenation treats null
            // as empty.
            _lblVersion.Text = "Version " + DataStore.GetProgramVersion();
            _lblSupport.Text = "Support: " + supportEmail;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutBox));
            this._lblProduct = new System.Windows.Forms.Label();
            this._lblVersion = new System.Windows.Forms.Label();
            this._lblSupport = new System.Windows.Forms.Label();
            this._btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // _lblProduct
            this._lblProduct.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 12F, System.Drawing.FontStyle.Bold);
            this._lblProduct.Location = new System.Drawing.Point(16, 16);
            this._lblProduct.Name = "_lblProduct";
            this._lblProduct.Size = new System.Drawing.Size(264, 24);
            this._lblProduct.TabIndex = 1;
            this._lblProduct.Text = "GarraLix";

            // _lblVersion
            this._lblVersion.Location = new System.Drawing.Point(16, 48);
            this._lblVersion.Name = "_lblVersion";
            this._lblVersion.Size = new System.Drawing.Size(264, 16);
            this._lblVersion.TabIndex = 2;

            // _lblSupport
            this._lblSupport.Location = new System.Drawing.Point(16, 72);
            this._lblSupport.Name = "_lblSupport";
            this._lblSupport.Size = new System.Drawing.Size(264, 16);
            this._lblSupport.TabIndex = 3;

            // _btnOK
            this._btnOK.DialogResult = DialogResult.OK;
            this._btnOK.Location = new System.Drawing.Point(205, 100);
            this._btnOK.Name = "_btnOK";
            this._btnOK.TabIndex = 0;
            this._btnOK.Text = "&OK";

            // AboutBox
            this.AcceptButton = this._btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnOK;
            this.ClientSize = new System.Drawing.Size(296, 134);
            this.Controls.Add(this._btnOK);
            this.Controls.Add(this._lblSupport);
            this.Controls.Add(this._lblVersion);
            this.Controls.Add(this._lblProduct);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About GarraLix";
            this.ResumeLayout(false);
        }
    #endregion
    }
}
