// Stand-in for Excel.exe: registers its install folder, or creates the Application, loads the
// COM add-in by its ProgId from the folder it runs from, and shows the workbook window.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Win32;
using ExcelApplication = GarraLix.Excel9.Interop.Application;

namespace GarraLix.Excel
{
    public static class Program
    {
        public const string InstallRootKey = @"Software\Microsoft\Office\12.0\Excel\InstallRoot";
        public const string AddInFile = "GarraLix.Addin.dll";
        public const string AddInProgId = "GarraLix.Addin.Connect";

        [STAThread]
        public static int Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/";
            if (args.Length > 0 && args[0].TrimStart('/', '-').Equals("regserver", StringComparison.OrdinalIgnoreCase))
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallRootKey))
                {
                    key.SetValue("Path", folder);
                }
                Console.WriteLine("Registered {0} as the Excel 12.0 install root.", folder);
                return 0;
            }

            ExcelApplication excel = new ExcelApplication();
            excel.Workbooks.Add();
            IDTExtensibility2 addIn = LoadAddIn(folder + AddInFile, AddInProgId);
            Array custom = new object[0];
            // Only OnConnection and OnDisconnection are called here; Excel also calls
            // OnAddInsUpdate, OnStartupComplete and OnBeginShutdown on a COM add-in.
            addIn.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            Application.Run(new ExcelWindow(excel));
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            return 0;
        }

        /// <summary>Creates the class of the assembly whose ProgId attribute matches, as COM would.</summary>
        public static IDTExtensibility2 LoadAddIn(string assemblyFile, string progId)
        {
            // The add-in is found by reflection in a file in this program's folder, whereas Excel
            // activates COM add-ins registered in the registry.
            Assembly assembly = Assembly.LoadFrom(assemblyFile);
            foreach (Type type in assembly.GetExportedTypes())
            {
                ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
                if (attribute != null && attribute.Value == progId)
                {
                    return (IDTExtensibility2)Activator.CreateInstance(type);
                }
            }
            throw new TypeLoadException(string.Format("{0} holds no class with ProgId {1}", assemblyFile, progId));
        }
    }
}
