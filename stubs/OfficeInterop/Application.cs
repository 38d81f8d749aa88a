// Stand-in for Excel's Application object: the workbooks, the selection, the menu bar, the
// workbook events, and the few worksheet functions the add-in asks for.
using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GarraLix.Office9.Interop;

namespace GarraLix.Excel9.Interop
{
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);

    public class Application
    {
        /// <summary>What Evaluate returns for a formula that fails (#VALUE!).</summary>
        public const int ValueError = -2146826273;

        private readonly Workbooks _workbooks;
        private readonly CommandBars _commandBars = new CommandBars();
        private Workbook _activeWorkbook;
        private object _selection;

        public bool Interactive = true;
        public bool ScreenUpdating = true;
        /// <summary>
        /// ActiveSheet is a writable field here, while Excel's ActiveSheet is a read-only property
        /// that changes when a sheet is activated.
        /// </summary>
        public Worksheet ActiveSheet;

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        /// <summary>Raised when Selection changes, so that the host can show it.</summary>
        public event EventHandler SelectionChanged;

        public Application()
        {
            _workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get { return _workbooks; } }

        public CommandBars CommandBars { get { return _commandBars; } }

        public Workbook ActiveWorkbook
        {
            get { return _activeWorkbook; }
            set
            {
                if (_activeWorkbook != value)
                {
                    _activeWorkbook = value;
                    ActiveSheet = value.Worksheets[0];
                }
            }
        }

        /// <summary>
        /// Selection can be set here and raises SelectionChanged, which Excel's Application lacks;
        /// in Excel, Selection is read-only and changes arrive through SheetSelectionChange.
        /// </summary>
        public object Selection
        {
            get { return _selection; }
            set
            {
                _selection = value;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        internal void RaiseWorkbookOpen(Workbook workbook)
        {
            if (WorkbookOpen != null)
            {
                WorkbookOpen(workbook);
            }
        }

        /// <summary>Returns true when a handler cancelled the save.</summary>
        internal bool RaiseWorkbookBeforeSave(Workbook workbook, bool saveAsUI)
        {
            bool cancel = false;
            if (WorkbookBeforeSave != null)
            {
                WorkbookBeforeSave(workbook, saveAsUI, ref cancel);
            }
            return cancel;
        }

        /// <summary>
        /// Asks for input in a small prompt. With Type 8 the answer must be a cell reference (A1,
        /// A1:C3, Sheet1!$A$1:$B$2, [Book1]Sheet1!$A$1) and the Range is returned; Cancel returns false.
        /// </summary>
        public object InputBox(object Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type)
        {
            string text = Default as string ?? "";
            while (true)
            {
                text = prompt(Convert.ToString(Prompt), Title as string ?? "Input", text);
                if (text == null)
                {
                    return false;
                }
                // Any Type but exactly 8 returns the typed text unchecked, while Excel reads Type
                // as a sum of flags, so 9 would allow a number or a reference.
                if (!(Type is int) || (int)Type != 8)
                {
                    return text;
                }
                try
                {
                    return resolveReference(text);
                }
                catch (Exception)
                {
                    MessageBox.Show("The reference that you typed is not valid.", "Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private Range resolveReference(string reference)
        {
            string sheetName = Worksheet.SheetNameOf(reference);
            Worksheet sheet = sheetName == null ? ActiveSheet : _activeWorkbook.FindSheet(sheetName);
            return sheet.get_Range(reference, System.Type.Missing);
        }

        private static string prompt(string message, string title, string initialText)
        {
            using (Form form = new Form())
            {
                Label label = new Label();
                TextBox textBox = new TextBox();
                Button ok = new Button();
                Button cancel = new Button();
                label.SetBounds(8, 8, 280, 32);
                label.Text = message;
                textBox.SetBounds(8, 44, 280, 20);
                textBox.Name = "reference";
                textBox.Text = initialText;
                ok.SetBounds(132, 74, 75, 23);
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                cancel.SetBounds(213, 74, 75, 23);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                form.Text = title;
                form.ClientSize = new Size(296, 104);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Controls.AddRange(new Control[] { label, textBox, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() == DialogResult.OK ? textBox.Text : null;
            }
        }

        private static readonly Regex TextFunction = new Regex("^Text\\(\"((?:[^\"]|\"\")*)\", \"(.*)\"\\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Evaluates Text("value", "format"): a number formatted with the number format (General
        /// leaves it as it is); ValueError when the value is not a number or the formula is not understood.
        /// </summary>
        public object Evaluate(object Name)
        {
            // Only Text on a quoted number is understood, where Excel evaluates any formula, and
            // the format goes through .NET format strings rather than Excel number formats.
            Match match = TextFunction.Match(Convert.ToString(Name));
            double number;
            if (!match.Success || !double.TryParse(match.Groups[1].Value.Replace("\"\"", "\""), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return ValueError;
            }
            string format = match.Groups[2].Value;
            if (format.Length == 0 || format.Equals(Cell.GeneralFormat, StringComparison.OrdinalIgnoreCase))
            {
                return number.ToString(CultureInfo.InvariantCulture);
            }
            return number.ToString(format, CultureInfo.InvariantCulture);
        }

        public Range Union(Range Arg1, Range Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8,
            object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16,
            object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24,
            object Arg25, object Arg26, object Arg27, object Arg28, object Arg29, object Arg30)
        {
            // Only the first two ranges are joined; Arg3 onward are ignored, unlike Excel, which
            // unites all ranges passed.
            return Range.Union(Arg1, Arg2);
        }

        /// <summary>The cells both ranges hold, or null when they don't meet.</summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3, object Arg4, object Arg5, object Arg6, object Arg7, object Arg8,
            object Arg9, object Arg10, object Arg11, object Arg12, object Arg13, object Arg14, object Arg15, object Arg16,
            object Arg17, object Arg18, object Arg19, object Arg20, object Arg21, object Arg22, object Arg23, object Arg24,
            object Arg25, object Arg26, object Arg27, object Arg28)
        {
            return Range.Intersect(Arg1, Arg2);
        }
    }
}
