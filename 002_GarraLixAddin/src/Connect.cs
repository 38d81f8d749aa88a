using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Microsoft.Win32;
using log4net;

using Extensibility;
using Excel = GarraLix.Excel9.Interop;
using GarraLix.Office9.Interop;
using System.Windows.Forms;


namespace GarraLix.Addin
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("2A01BCCD-6427-4846-B20C-F5364FE3EE01"), ProgId("GarraLix.Addin.Connect")]
	public class Connect : IDTExtensibility2
	{
        private readonly static ILog _logger = Log.GetLog(Assembly.GetExecutingAssembly().Location + ".config");
        private  const int KILL_TIME_MSECS = 2000;

        private static readonly string PUBLISH_RESOURCE_BITMAP = "GarraLix.Addin.publish.bmp";
        private static readonly string SUBSCRIBE_RESOURCE_BITMAP = "GarraLix.Addin.subscribe.bmp";
		private static readonly string SYNCHRONIZE_RESOURCE_BITMAP = "GarraLix.Addin.synchronize.bmp";
		private static readonly string DELETE_RESOURCE_BITMAP = "GarraLix.Addin.delete.bmp";

        private ClientApplication _clientApplication = null;
        public ClientApplication ClientApplication
        {
            get { return _clientApplication; }
        }

        private Excel.Application _excelApplication;
        private object _addInInstance;

        // menubar buttons
        private CommandBarButton _loginButton;
        private CommandBarButton _logoutButton;
        private CommandBarButton _publishButton;
        private CommandBarButton _subscribeButton;
        private CommandBarButton _deleteButton;
        private CommandBarButton _synchronizeButton;
        private CommandBarPopup _GarraLixMenu;

        private CommandBarButton _newPublicationMenuItem;
        private CommandBarButton _newSubscriptionMenuItem;
        private CommandBarButton _synchronizeAllMenuItem;
        private CommandBarButton _deleteSubscriptionsMenuItem;
        private CommandBarButton _editDeletePublicationsMenuItem;
        private CommandBarButton _changePasswordMenuItem;
        private CommandBarButton _logoutMenuItem;
        private CommandBarButton _loginMenuItem;
        private CommandBarButton _optionsMenuItem;
        private CommandBarButton _helpMenuItem;
        private CommandBarButton _aboutBoxMenuItem;
        private double _excelVersion;
        private SplashScreen splashScreen;
        private System.Timers.Timer _killTimer;

        /// <summary>
		///		Implements the constructor for the Add-in object.
		/// </summary>
		public Connect()
		{
            if (Utility.IsNullOrEmpty(Thread.CurrentThread.Name))
            {
                Thread.CurrentThread.Name = "GarraLix.Addin";
            }
		}

        /// <summary>
        ///		Implements the OnConnection method of the IDTExtensibility2 interface.
        ///		Receives notification that the Add-in is being loaded.
        /// </summary>
        /// <param name="application">
        ///		Root object of the host application.
        /// </param>
        /// <param name="connectMode">
        ///		Describes how the Add-in is being loaded.
        /// </param>
        /// <param name="addInInst">
        ///		Object representing this Add-in.
        /// </param>	
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            _excelApplication = (Excel.Application) application;
            _addInInstance = addInInst;

            try
            {
                string ver = Marshal.GetActiveObject("Excel.Application").GetType().InvokeMember(
                    "Version",
                    BindingFlags.GetProperty,
                    null,
                    Marshal.GetActiveObject("Excel.Application"),
                    null).ToString();
                _excelVersion = double.Parse(ver, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.Exception exception)
            {
                _logger.Error("Error getting excel version", exception);

            }

            _logger.Debug("Connect.OnConnection(): _excelVersion is " + _excelVersion);

#if DEBUG
			bool showWelcomeScreen = true;
#else
            /* normally get this value from registry */
            bool showWelcomeScreen = getShowWelcomeScreen();
#endif
            // Set before the splash screen, the add-in's first window: the mode cannot change once
            // a window exists.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            if (showWelcomeScreen)
            {
                splashScreen = new SplashScreen();
                if (splashScreen != null)
                {
                    splashScreen.Show();
                    /* Setup the kill timer for the welcome screen */
                    _killTimer = new System.Timers.Timer();
                    _killTimer.Elapsed += new ElapsedEventHandler(_killTimer_Elapsed);
                    _killTimer.Interval = KILL_TIME_MSECS;
                    _killTimer.Enabled = true;
                }
            }

            _clientApplication = new ClientApplication(_excelApplication);

            ClientApplication.UserLoggedIn += new EventHandler(_clientApplication_UserLoggedIn);
            ClientApplication.UserLoggedOut += new EventHandler(_clientApplication_UserLoggedOut);

            object missing = Type.Missing;
            this._GarraLixMenu = (CommandBarPopup)this._excelApplication.CommandBars.ActiveMenuBar.Controls.Add(
                                        /* CommandBarControlType = */
                                        MsoControlType.msoControlPopup, missing, missing,
                                        /* _CommandBarBuiltInControlID = */
                                        missing, missing);
            _GarraLixMenu.Caption = "&GarraLix";                    
            _GarraLixMenu.TooltipText = "Publish and Subscribe GarraLix";        

            _publishButton = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _publishButton.FaceId = 15;
            _publishButton.Caption = "Publish";
            _publishButton.TooltipText = "Share data from selected range";
            _publishButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
            setButtonBitmap(_publishButton, PUBLISH_RESOURCE_BITMAP);
            _publishButton.Click += new _CommandBarButtonEvents_ClickEventHandler(this.publishButton_Click);

            _subscribeButton = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _subscribeButton.FaceId = 37;
            _subscribeButton.Caption = "Subscribe";
            _subscribeButton.TooltipText = "Retrieve shared data";
            _subscribeButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
            setButtonBitmap(_subscribeButton, SUBSCRIBE_RESOURCE_BITMAP);
            _subscribeButton.Click += new _CommandBarButtonEvents_ClickEventHandler(this.subscribeButton_Click);

            _synchronizeButton = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _synchronizeButton.FaceId = 967;
            _synchronizeButton.Caption = "Synchronize";
            _synchronizeButton.TooltipText = "Synchronize shared data";
            _synchronizeButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
            setButtonBitmap(_synchronizeButton, SYNCHRONIZE_RESOURCE_BITMAP);
            _synchronizeButton.Click += new _CommandBarButtonEvents_ClickEventHandler(this.synchronizeButton_Click);

            _deleteButton = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _deleteButton.FaceId = 111;
            _deleteButton.Caption = "Delete";
            _deleteButton.TooltipText = "Delete GarraLix from selected cells";
            _deleteButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
            setButtonBitmap(_deleteButton, DELETE_RESOURCE_BITMAP);
            _deleteButton.Click += new _CommandBarButtonEvents_ClickEventHandler(this.deleteButton_Click);

            // Each menu item is its button's own control, whose Click is already handled above.
            _newPublicationMenuItem = (CommandBarButton)_publishButton.Control;
            _newSubscriptionMenuItem = (CommandBarButton)_subscribeButton.Control;
            _synchronizeAllMenuItem = (CommandBarButton)_synchronizeButton.Control;
            _deleteSubscriptionsMenuItem = (CommandBarButton)_deleteButton.Control;

            _editDeletePublicationsMenuItem = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _editDeletePublicationsMenuItem.BeginGroup = true;
            _editDeletePublicationsMenuItem.Caption = "Edit / Delete &Publications";
            _editDeletePublicationsMenuItem.TooltipText = "Edit details about publication or delete publication";
            _editDeletePublicationsMenuItem.Click += new _CommandBarButtonEvents_ClickEventHandler(this.editPublicationsButton_Click);

            // change password MenuItem
            _changePasswordMenuItem = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _changePasswordMenuItem.BeginGroup = true;
            _changePasswordMenuItem.Caption = "Change &Password...";
            _changePasswordMenuItem.TooltipText = "Change your GarraLix password.";
            _changePasswordMenuItem.Click += new _CommandBarButtonEvents_ClickEventHandler(this._changePasswordMenuItem_Click);

            _logoutMenuItem = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _logoutMenuItem.BeginGroup = false;
            _logoutMenuItem.Caption = "&Logout";
            _logoutMenuItem.Enabled = false;
            _logoutMenuItem.TooltipText = "Logout of HTML Live.";
            _logoutMenuItem.Click += new _CommandBarButtonEvents_ClickEventHandler(this.logoutButton_Click);

            _loginMenuItem = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _loginMenuItem.BeginGroup = false;
            _loginMenuItem.Caption = "&Login";
            _loginMenuItem.Enabled = true;
            _loginMenuItem.TooltipText = "Login to GarraLix.";
            _loginMenuItem.Click += new _CommandBarButtonEvents_ClickEventHandler(this.loginButton_Click);

            _optionsMenuItem = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _optionsMenuItem.BeginGroup = true;
            _optionsMenuItem.Caption = "&Options...";
            _optionsMenuItem.TooltipText = "Change your GarraLix options and contacts.";
            _optionsMenuItem.Click += new _CommandBarButtonEvents_ClickEventHandler(this.optionsButton_Click);
                        
            _helpMenuItem = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _helpMenuItem.BeginGroup = true;
            _helpMenuItem.FaceId = 984;
            _helpMenuItem.Caption = "Help";
            _helpMenuItem.TooltipText = "Show GarraLix Help";
            _helpMenuItem.Style = MsoButtonStyle.msoButtonIconAndCaption;
            setButtonBitmap(_helpMenuItem, DELETE_RESOURCE_BITMAP);
            _helpMenuItem.Click += new _CommandBarButtonEvents_ClickEventHandler(this._helpMenuItem_Click);

            _aboutBoxMenuItem = (CommandBarButton)_GarraLixMenu.Controls.Add(MsoControlType.msoControlButton, missing, missing, missing, missing);
            _aboutBoxMenuItem.BeginGroup = true;
            _aboutBoxMenuItem.FaceId = 645;
            _aboutBoxMenuItem.Caption = "About GarraLix";
            _aboutBoxMenuItem.Style = MsoButtonStyle.msoButtonIconAndCaption;
            setButtonBitmap(_aboutBoxMenuItem, DELETE_RESOURCE_BITMAP);
            _aboutBoxMenuItem.Click += new _CommandBarButtonEvents_ClickEventHandler(this._aboutBoxMenuItem_Click);
                        
            _excelApplication.WorkbookOpen += new GarraLix.Excel9.Interop.AppEvents_WorkbookOpenEventHandler(this._excelApplication_WorkbookOpen);
            _excelApplication.WorkbookBeforeSave += new GarraLix.Excel9.Interop.AppEvents_WorkbookBeforeSaveEventHandler(this._excelApplication_WorkbookBeforeSave);
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(currentDomain_UnhandledException);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(unhandledExceptionCatcher);
		}

		/// <summary>
		///     Implements the OnDisconnection method of the IDTExtensibility2 interface.
		///     Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param name="disconnectMode">
		///		Describes how the Add-in is being unloaded.
		/// </param>
		/// <param name="custom">
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
		}

		/// <summary>
		///      Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
		///      Receives notification that the collection of Add-ins has changed.
		/// </summary>
		/// <param name="custom">
		///		Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

        private void _killTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _killTimer.Enabled = false;
            _killTimer = null;
            if (splashScreen != null)
            {
                splashScreen.Hide();
            }
        }

        private bool getShowWelcomeScreen()
        {
            bool showWelcomeScreen = true;
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey("Software\\GarraLix"))
            {
                string showWelcomeScreen_string = (string)regKey.GetValue("ShowWelcomeScreen");
                if (showWelcomeScreen_string == null)
                {
                    regKey.SetValue("ShowWelcomeScreen", "False");
                    
                }
                else 
                {
                    showWelcomeScreen = (showWelcomeScreen_string == "True");
                }
            }
            return showWelcomeScreen;
        }


        private void setButtonBitmap(CommandBarButton button, string resourceName)
        {
            try
            {
                // Save the data in the global clipboard to restore after setting the button's image
                IDataObject savedClipboardData = System.Windows.Forms.Clipboard.GetDataObject();
                string[] savedFormats = savedClipboardData.GetFormats();
                DataObject restoreClipboardData = new DataObject();
                foreach (string format in savedFormats)
                {
                    restoreClipboardData.SetData(format, savedClipboardData.GetData(format));
                }

                // Get an Assembly, Stream, a Bitmap and its upper-left pixel color
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                Stream myStream = myAssembly.GetManifestResourceStream(resourceName);
                System.Drawing.Bitmap bitmap = new Bitmap(myStream);
                Color buttonColor = bitmap.GetPixel(0, 0);
                Bitmap mask = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

                // Mark all pixels having the upper-left pixel color as transparent and paint them in the control color.
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        if (bitmap.GetPixel(x, y) == buttonColor)
                        {
                            setPixelMaskTransparency(mask, x, y, true);
                            bitmap.SetPixel(x, y, SystemColors.Control);
                        }
                    }
                }

                // Copy to the GLOBAL clipboard, then to the button's image
                Clipboard.SetDataObject(bitmap);
                button.PasteFace();

                // Set the mask for Excel 10.0 and later, restore the global clipboard
                if (_excelVersion >= 10.0)
                {
                    button.GetType().InvokeMember("Mask", BindingFlags.SetProperty, null, button, new object[] { ConvertImage.Convert(mask) });
                }
                try
                {
                    Clipboard.SetDataObject(restoreClipboardData);
                }
                catch (Exception exception)
                {
                    _logger.Error("Failed to restore clipboard data", exception);
                }
                mask.Dispose();
                bitmap.Dispose();
                myStream.Dispose();
            }
            catch (System.Exception ex)
            {
                button.Style = MsoButtonStyle.msoButtonCaption;
                _logger.Error("Error in setting button bitmap", ex);
            }
        }


        private unsafe void setPixelMaskTransparency(Bitmap bm, int x, int y, bool transparent)
        {
            byte mask = (byte)(0x80 >> (x & 0x7));  // Determine which bit of the byte w're gonna change
            System.Drawing.Imaging.BitmapData bitmapData = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
            byte* input = (byte*)bitmapData.Scan0.ToPointer();
            int offset = y * bitmapData.Stride + (x >> 3); // Find the location of the pixel's single bit
            if (transparent) input[offset] |= mask;
            else input[offset] &= (byte)(mask ^ 0xFF);
            bm.UnlockBits(bitmapData);
        }

        private void publishButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            _clientApplication.PublishData();
        }

        private void subscribeButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            _clientApplication.SubscribeToData();
        }

        private void deleteButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            _clientApplication.Delete();
        }

        private void synchronizeButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            _clientApplication.Synchronize();
        }

        private void editPublicationsButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            _clientApplication.EditPublications();
        }

        private void _changePasswordMenuItem_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            _clientApplication.ChangePassword();
        }

        private void _helpMenuItem_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            _clientApplication.ShowHelp();
        }


        private void _aboutBoxMenuItem_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            _clientApplication.AboutBox();
        }       

        private void loginButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            _clientApplication.Login();
        }

        private void logoutButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            ClientApplication.LogoutCurrentUser();
        }

        private void optionsButton_Click(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            _clientApplication.Options();
        }

        private static void unhandledExceptionCatcher(object sender,  ThreadExceptionEventArgs e)
        {
            if(e != null)
            {
                ClientApplication.ProcessUnhandledException(e.Exception);
            }
        }

        private void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                ClientApplication.ProcessUnhandledException(e.ExceptionObject as Exception);
            }
        }

        private void _excelApplication_WorkbookOpen(GarraLix.Excel9.Interop.Workbook workBook)
        {
            _clientApplication.OnWorkbookSaveOrOpen(workBook, false);
        }

        private void _excelApplication_WorkbookBeforeSave(GarraLix.Excel9.Interop.Workbook workBook, bool saveAsUI, ref bool cancel)
        {
            _clientApplication.OnWorkbookSaveOrOpen(workBook, true);
        }

        private void _clientApplication_UserLoggedIn(object sender, EventArgs e)
        {
            _logoutMenuItem.Enabled = true;
            _loginMenuItem.Enabled = false;
        }

        private void _clientApplication_UserLoggedOut(object sender, EventArgs e)
        {
            _logoutMenuItem.Enabled = false;
            _loginMenuItem.Enabled = true;
        }
    }
}
