// Stand-in for Excel's workbook, worksheet, name and comment objects: cells kept in memory, and a
// plain XML file for Open and Save.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace GarraLix.Excel9.Interop
{
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }

    public interface _Workbook
    {
        string Name { get; }
        Names Names { get; }
    }

    public interface _Worksheet
    {
        void Activate();
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        internal Workbooks(Application application)
        {
            _application = application;
        }

        public int Count { get { return _workbooks.Count; } }

        public Workbook this[int index] { get { return _workbooks[index - 1]; } }

        /// <summary>A new workbook, Book1, Book2..., with one sheet Sheet1, made the active one.</summary>
        public Workbook Add()
        {
            Workbook workbook = new Workbook(_application, "Book" + (_workbooks.Count + 1));
            // A new workbook gets one sheet here; Excel creates as many as its SheetsInNewWorkbook
            // setting asks for.
            workbook.AddSheet("Sheet1");
            _workbooks.Add(workbook);
            _application.ActiveWorkbook = workbook;
            return workbook;
        }

        /// <summary>Reads a workbook saved by Workbook.SaveAs, makes it active and raises WorkbookOpen.</summary>
        public Workbook Open(string fileName)
        {
            XElement root = XElement.Load(fileName);
            Workbook workbook = new Workbook(_application, Path.GetFileName(fileName));
            workbook.FullName = Path.GetFullPath(fileName);
            foreach (XElement sheetElement in root.Elements("sheet"))
            {
                Worksheet sheet = workbook.AddSheet((string)sheetElement.Attribute("name"));
                foreach (XElement cellElement in sheetElement.Elements("cell"))
                {
                    Cell cell = sheet.GetCell((int)cellElement.Attribute("row"), (int)cellElement.Attribute("column"), true);
                    cell.Value = Cell.Parse((string)cellElement.Attribute("type"), (string)cellElement.Element("value"));
                    cell.NumberFormat = (string)cellElement.Attribute("format") ?? Cell.GeneralFormat;
                    if (cellElement.Element("comment") != null)
                    {
                        cell.Comment = new Comment(cell, (string)cellElement.Element("comment"));
                    }
                }
            }
            foreach (XElement nameElement in root.Elements("name"))
            {
                workbook.Names.Add((string)nameElement.Attribute("name"), (string)nameElement.Attribute("refersTo"));
            }
            _workbooks.Add(workbook);
            // ActiveSheet is left as it was; Excel also makes a sheet of the opened workbook the
            // active sheet.
            _application.ActiveWorkbook = workbook;
            _application.RaiseWorkbookOpen(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator()
        {
            return _workbooks.ToArray().GetEnumerator();
        }
    }

    public class Workbook : _Workbook
    {
        private readonly List<Worksheet> _sheets = new List<Worksheet>();
        private string _name;

        internal readonly Application Application;
        public readonly Names Names;
        public string FullName;

        internal Workbook(Application application, string name)
        {
            Application = application;
            _name = name;
            Names = new Names(this);
        }

        public string Name { get { return _name; } }
        Names _Workbook.Names { get { return Names; } }

        /// <summary>
        /// This list counts from 0 and takes only numbers; Excel's Worksheets collection counts
        /// from 1 and also takes a sheet name.
        /// </summary>
        public IList<Worksheet> Worksheets { get { return _sheets.AsReadOnly(); } }

        internal Worksheet AddSheet(string name)
        {
            Worksheet sheet = new Worksheet(this, name);
            _sheets.Add(sheet);
            return sheet;
        }

        internal Worksheet FindSheet(string name)
        {
            return _sheets.Find(delegate(Worksheet sheet) { return string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>Raises WorkbookBeforeSave and, unless a handler cancels, writes the workbook to the file.</summary>
        public void SaveAs(string fileName)
        {
            if (Application.RaiseWorkbookBeforeSave(this, fileName != FullName))
            {
                return;
            }
            // The file is plain XML of sheets, cells and names, which Excel cannot read as a
            // workbook; Excel writes its own workbook format.
            XElement root = new XElement("workbook");
            foreach (Worksheet sheet in _sheets)
            {
                XElement sheetElement = new XElement("sheet", new XAttribute("name", sheet.Name));
                foreach (KeyValuePair<long, Cell> pair in sheet.Cells)
                {
                    Cell cell = pair.Value;
                    if (cell.Value == null && cell.Comment == null && Cell.GeneralFormat.Equals(cell.NumberFormat))
                    {
                        continue;
                    }
                    XElement cellElement = new XElement("cell", new XAttribute("row", cell.Row), new XAttribute("column", cell.Column),
                        new XAttribute("format", cell.NumberFormat));
                    if (cell.Value != null)
                    {
                        cellElement.Add(new XAttribute("type", cell.Value.GetType().Name),
                            new XElement("value", Convert.ToString(cell.Value, CultureInfo.InvariantCulture)));
                    }
                    if (cell.Comment != null)
                    {
                        cellElement.Add(new XElement("comment", cell.Comment.Text(Type.Missing, Type.Missing, Type.Missing)));
                    }
                    sheetElement.Add(cellElement);
                }
                root.Add(sheetElement);
            }
            for (int i = 1; i <= Names.Count; i++)
            {
                Name name = Names.Item(i, null, null);
                root.Add(new XElement("name", new XAttribute("name", name.Name), new XAttribute("refersTo", name.RefersTo)));
            }
            root.Save(fileName);
            FullName = Path.GetFullPath(fileName);
            _name = Path.GetFileName(fileName);
        }
    }

    /// <summary>One cell's contents; a sheet keeps only the cells that were touched.</summary>
    public class Cell
    {
        public const string GeneralFormat = "General";

        public readonly int Row;
        public readonly int Column;
        public object Value;
        public object NumberFormat = GeneralFormat;
        public Comment Comment;

        internal Cell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        /// <summary>What a typed entry becomes: a number when it reads as one, else the text.</summary>
        public static object FromInput(string text)
        {
            double number;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            // Only numbers in the invariant culture are recognised; Excel also turns typed dates,
            // percentages and TRUE or FALSE into values and reads numbers in the user's locale.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : text;
        }

        internal static object Parse(string type, string text)
        {
            switch (type)
            {
                case null: return null;
                case "Double": return double.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean": return bool.Parse(text);
                default: return text;
            }
        }
    }

    public class Worksheet : _Worksheet
    {
        private readonly Workbook _workbook;
        internal readonly SortedDictionary<long, Cell> Cells = new SortedDictionary<long, Cell>();

        public readonly string Name;

        internal Worksheet(Workbook workbook, string name)
        {
            _workbook = workbook;
            Name = name;
        }

        public object Parent { get { return _workbook; } }

        public void Activate()
        {
            _workbook.Application.ActiveWorkbook = _workbook;
            _workbook.Application.ActiveSheet = this;
        }

        internal Cell GetCell(int row, int column, bool create)
        {
            long key = (long)row * 100000 + column;
            Cell cell;
            if (!Cells.TryGetValue(key, out cell) && create)
            {
                cell = new Cell(row, column);
                Cells.Add(key, cell);
            }
            return cell;
        }

        /// <summary>
        /// A reference such as "A1", "$A$1:$B$2" or "Sheet1!A1" (a leading "=" and "[Book]" are
        /// allowed), or two ranges whose corners bound the result. A reference to another sheet throws.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = Cell1 as Range;
            Range second = Cell2 as Range;
            if (first != null && second != null)
            {
                return new Range(this, new Area(Math.Min(first.Row, second.Row), Math.Min(first.Column, second.Column),
                    Math.Max(first.LastRow, second.LastRow), Math.Max(first.LastColumn, second.LastColumn)));
            }
            // When Cell2 is a string, or only one argument is a Range, Cell2 is ignored; Excel
            // also takes two address strings as the corners of the range.
            string reference = Convert.ToString(Cell1).Trim();
            string sheetName = SheetNameOf(reference);
            if (sheetName != null && !string.Equals(sheetName, Name, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The reference " + reference + " is not on sheet " + Name);
            }
            reference = reference.Substring(reference.LastIndexOf('!') + 1).TrimStart('=');
            List<Area> areas = new List<Area>();
            foreach (string part in reference.Split(','))
            {
                areas.Add(Area.Parse(part));
            }
            return new Range(this, areas);
        }

        /// <summary>The sheet a reference such as "=[Book1]'Sheet 1'!$A$1" names, or null when it names none.</summary>
        internal static string SheetNameOf(string reference)
        {
            int bang = reference.LastIndexOf('!');
            if (bang < 0)
            {
                return null;
            }
            string sheetName = reference.Substring(0, bang).Trim().TrimStart('=').Trim('\'');
            return sheetName.Substring(sheetName.IndexOf(']') + 1);
        }

        public Range get_Range(object Cell1)
        {
            return get_Range(Cell1, Type.Missing);
        }
    }

    public class Names
    {
        private readonly Workbook _workbook;
        private readonly List<Name> _names = new List<Name>();

        internal Names(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count { get { return _names.Count; } }

        /// <summary>By 1-based index, or by name.</summary>
        public Name Item(object Index, object IndexLocal, object RefersTo)
        {
            if (Index is int)
            {
                return _names[(int)Index - 1];
            }
            Name found = _names.Find(delegate(Name name) { return string.Equals(name.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase); });
            if (found == null)
            {
                throw new ArgumentException("No name " + Index);
            }
            return found;
        }

        /// <summary>Defines a name for a range or a reference such as "=Sheet1!$A$1"; an existing name is redefined.</summary>
        public Name Add(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category,
            object NameLocal, object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local)
        {
            return Add(Convert.ToString(Name), RefersTo);
        }

        internal Name Add(string name, object refersTo)
        {
            Range range = refersTo as Range;
            // The sheet name is written without quotes even when it holds spaces; Excel writes
            // such a reference as ='Sheet 1'!$A$1.
            string reference = range != null
                ? "=" + range.Worksheet.Name + "!" + range.get_Address(true, true, XlReferenceStyle.xlA1, false, null)
                : Convert.ToString(refersTo);
            _names.RemoveAll(delegate(Name existing) { return string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase); });
            Name result = new DefinedName(this, name, reference);
            _names.Add(result);
            return result;
        }

        internal Workbook Workbook { get { return _workbook; } }

        internal void Remove(Name name)
        {
            _names.Remove(name);
        }
    }

    public interface Name
    {
        string Name { get; }
        object RefersTo { get; }
        Range RefersToRange { get; }
        void Delete();
    }

    internal class DefinedName : Name
    {
        private readonly Names _names;
        private readonly string _name;
        private readonly string _refersTo;

        internal DefinedName(Names names, string name, string refersTo)
        {
            _names = names;
            _name = name;
            _refersTo = refersTo;
        }

        public string Name { get { return _name; } }

        public object RefersTo { get { return _refersTo; } }

        /// <summary>The cells the name stands for; throws when its sheet is gone or the reference is not a range.</summary>
        public Range RefersToRange
        {
            get
            {
                string sheetName = Worksheet.SheetNameOf(_refersTo);
                Worksheet sheet = sheetName == null ? null : _names.Workbook.FindSheet(sheetName);
                if (sheet == null)
                {
                    throw new InvalidOperationException("The name " + _name + " does not refer to a range");
                }
                return sheet.get_Range(_refersTo, Type.Missing);
            }
        }

        public void Delete()
        {
            _names.Remove(this);
        }
    }

    public class Comment
    {
        private readonly Cell _cell;
        private string _text;

        internal Comment(Cell cell, string text)
        {
            _cell = cell;
            _text = text ?? "";
        }

        /// <summary>Returns the comment's text; given a string as the first argument, sets it first.</summary>
        public string Text(object Text, object Start, object Overwrite)
        {
            if (Text is string)
            {
                // Start and Overwrite are ignored, so the whole text is replaced; Excel uses them
                // to place the new text within the existing one.
                _text = (string)Text;
            }
            return _text;
        }

        public void Delete()
        {
            _cell.Comment = null;
        }
    }
}
