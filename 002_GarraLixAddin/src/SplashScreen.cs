/*
 * Shows a small borderless welcome window, centred on screen, kept above other windows and left
 * out of the taskbar, with two fixed labels. Its Hide replaces the form's own and can be called
 * from a thread other than the window's.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarraLix.Addin
{
    /// <summary>
    /// A small borderless welcome window that Connect shows when the add-in starts and hides from
    /// its timer.
    /// </summary>
    public class SplashScreen : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label _lblWelcome;
        private System.Windows.Forms.Label _lblText;

        public SplashScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Connect's timer calls this from a worker thread, so the window is hidden on its own thread.
        /// </summary>
        public new void Hide()
        {
            if (InvokeRequired)
            {
                // BeginInvoke only queues base.Hide on the window's thread and returns at once,
                // without waiting for the window to disappear.
                BeginInvoke(new MethodInvoker(base.Hide));
            }
            else
            {
                base.Hide();
            }
        }

    #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this._lblWelcome = new System.Windows.Forms.Label();
            this._lblText = new System.Windows.Forms.Label();
            this.SuspendLayout();

            // _lblWelcome
            this._lblWelcome.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 14F, System.Drawing.FontStyle.Bold);
            this._lblWelcome.Location = new System.Drawing.Point(16, 20);
            this._lblWelcome.Name = "_lblWelcome";
            this._lblWelcome.Size = new System.Drawing.Size(288, 28);
            this._lblWelcome.Text = "Welcome to GarraLix";

            // _lblText
            this._lblText.Location = new System.Drawing.Point(16, 56);
            this._lblText.Name = "_lblText";
            this._lblText.Size = new System.Drawing.Size(288, 40);
            this._lblText.Text = "Publish ranges of your workbooks to your contacts and subscribe to theirs from the GarraLix menu.";

            // SplashScreen
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(320, 110);
            this.Controls.Add(this._lblText);
            this.Controls.Add(this._lblWelcome);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    #endregion
    }
}
