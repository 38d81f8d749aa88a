using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GarraLix
{
	public class LauncherForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LauncherForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on explicit disposal, not when called from the
			// finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "LauncherForm";
			this.Text = "Form1";

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{

			// Stays null until a probe finds a Path value. Each later probe runs only while it is
			// still null, so the newest version found wins.
			Object objInstallPath = null;
			//Figure out whcih version of Excel is installed
			using(RegistryKey rk12 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\12.0\Excel\InstallRoot",false))
			{
				if(rk12 != null)
				{
					objInstallPath = rk12.GetValue("Path");
				}
			}

			// A key that exists but has no Path value also leaves this null, so the next older
			// version is still tried.
			if(objInstallPath == null)
			{
				using(RegistryKey rk11 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\11.0\Excel\InstallRoot",false))
				{
					if(rk11 != null)
					{
						objInstallPath = rk11.GetValue("Path");
					}
				}
			}

			if(objInstallPath == null)
			{
				using(RegistryKey rk10 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\10.0\Excel\InstallRoot",false))
				{
					if(rk10 != null)
					{
						objInstallPath = rk10.GetValue("Path");
					}
				}
			}

			if(objInstallPath == null)
			{
				using(RegistryKey rk9 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Office\9.0\Excel\InstallRoot",false))
				{
					if(rk9 != null)
					{
						objInstallPath = rk9.GetValue("Path");
					}
				}
			}

			// Path is joined to "Excel.exe" with no separator added, so the stored value must
			// already end with a backslash.
			if(objInstallPath == null)
			{
				MessageBox.Show("A version of Excel was not found on the machine. " + Environment.NewLine +
					"GarraLix requires Excel 2000, XP, 2003, or 2007 to be installed.","GarraLix",MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}

			//Launch Excel

			System.Diagnostics.Process.Start(objInstallPath.ToString() + "Excel.exe");

		}
	}
}
