using System;
using Extensibility;
using GarraLix.Addin;
using GarraLix.Excel9.Interop;
using GarraLix.Office9.Interop;

namespace GarraLix.Tests
{
    /// <summary>
    /// A user's Excel: the stand-in Application with Book1, and the add-in connected to it as the
    /// host program connects it.
    /// </summary>
    internal class Session
    {
        public const string Password = "secret1";

        public readonly Application Excel = new Application();
        public Connect Connect;
        public string Email;
        public DataStore Store;

        public Session()
        {
            Excel.Workbooks.Add();
            Ui.Run(delegate
            {
                Connect = new Connect();
                Array custom = new object[0];
                Connect.OnConnection(Excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            });
        }

        /// <summary>Makes a new account on the service and returns its e-mail.</summary>
        public static string SignUp(string name)
        {
            string email = name.ToLowerInvariant() + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            DataStore.CheckWebServiceStatus();
            DataStore.RegisterNewUser(email, name, Password);
            return email;
        }

        /// <summary>A new account, logged in to this session's add-in.</summary>
        public DataStore LogIn(string name)
        {
            Email = SignUp(name);
            Use();
            DataStore.Login(Email, Password, Excel, out Store);
            return Store;
        }

        /// <summary>Makes this session's user the one logged in; the add-in keeps one login per process.</summary>
        public void Use()
        {
            Connect.ClientApplication.TEST_login(Email, Password, Excel);
        }

        public Range Range(string reference)
        {
            return Excel.ActiveSheet.get_Range(reference, Type.Missing);
        }

        public Range Select(string reference)
        {
            Range range = Range(reference);
            range.Select();
            return range;
        }

        public CommandBarButton MenuItem(string caption)
        {
            foreach (CommandBarControl control in Excel.CommandBars.ActiveMenuBar.Controls)
            {
                CommandBarPopup popup = control as CommandBarPopup;
                if (popup != null && popup.Caption == "&GarraLix")
                {
                    foreach (CommandBarControl item in popup.Controls)
                    {
                        if (item.Caption.Replace("&", "") == caption)
                            return (CommandBarButton)item;
                    }
                }
            }
            throw new ArgumentException("No menu item " + caption);
        }

        /// <summary>Clicks the GarraLix menu item as the host does, answering the windows it opens.</summary>
        public System.Collections.Generic.List<string> Click(string caption, params Action<System.Windows.Forms.Form>[] answers)
        {
            CommandBarButton item = MenuItem(caption);
            return Ui.Run(delegate { item.Execute(); }, answers);
        }

        public string[] NamesStartingWith(string prefix)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            Names workbookNames = Excel.ActiveWorkbook.Names;
            for (int i = 1; i <= workbookNames.Count; i++)
            {
                string name = workbookNames.Item(i, null, null).Name;
                if (name.StartsWith(prefix))
                    names.Add(name);
            }
            return names.ToArray();
        }

        public static string CommentOf(Range cell)
        {
            return cell.Comment == null ? null : cell.Comment.Text(Type.Missing, Type.Missing, Type.Missing);
        }
    }
}
