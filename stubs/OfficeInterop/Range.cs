// Stand-in for Excel's Range: one or more rectangles of cells on a worksheet.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace GarraLix.Excel9.Interop
{
    /// <summary>A rectangle of cells, 1-based and inclusive.</summary>
    internal struct Area
    {
        public readonly int Row, Column, LastRow, LastColumn;

        public Area(int row, int column, int lastRow, int lastColumn)
        {
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        private static readonly Regex CellPattern = new Regex(@"^\$?([A-Za-z]{1,3})\$?([0-9]+)$");

        /// <summary>"A1", "$B$2" or "A1:C3".</summary>
        public static Area Parse(string reference)
        {
            string[] corners = reference.Trim().Split(':');
            if (corners.Length > 2)
            {
                throw new FormatException("Not a cell reference: " + reference);
            }
            // Only cell references parse; whole columns or rows such as "A:A" or "1:1", which
            // Excel accepts, throw FormatException here.
            int[] first = parseCell(corners[0]);
            int[] last = corners.Length == 2 ? parseCell(corners[1]) : first;
            return new Area(Math.Min(first[0], last[0]), Math.Min(first[1], last[1]), Math.Max(first[0], last[0]), Math.Max(first[1], last[1]));
        }

        private static int[] parseCell(string text)
        {
            Match match = CellPattern.Match(text.Trim());
            if (!match.Success)
            {
                throw new FormatException("Not a cell reference: " + text);
            }
            int column = 0;
            foreach (char letter in match.Groups[1].Value.ToUpperInvariant())
            {
                column = column * 26 + (letter - 'A' + 1);
            }
            int row = int.Parse(match.Groups[2].Value);
            if (row < 1 || row > 65536 || column > 256)
            {
                throw new FormatException("Outside the worksheet: " + text);
            }
            return new int[] { row, column };
        }

        public static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }

        public string ToAddress(bool absolute)
        {
            string dollar = absolute ? "$" : "";
            string first = dollar + ColumnName(Column) + dollar + Row;
            return Row == LastRow && Column == LastColumn ? first : first + ":" + dollar + ColumnName(LastColumn) + dollar + LastRow;
        }
    }

    public class Areas
    {
        private readonly Range _range;

        internal Areas(Range range)
        {
            _range = range;
        }

        public int Count { get { return _range.AreaList.Count; } }

        public Range this[int index] { get { return new Range(_range.Worksheet, _range.AreaList[index - 1]); } }
    }

    public class Range
    {
        private enum Counting { Cells, Rows, Columns }

        private readonly Worksheet _worksheet;
        internal readonly List<Area> AreaList;
        private readonly Counting _counting;

        internal Range(Worksheet worksheet, Area area) : this(worksheet, new List<Area>(new Area[] { area }), Counting.Cells)
        {
        }

        internal Range(Worksheet worksheet, List<Area> areas) : this(worksheet, areas, Counting.Cells)
        {
        }

        private Range(Worksheet worksheet, List<Area> areas, Counting counting)
        {
            _worksheet = worksheet;
            AreaList = areas;
            _counting = counting;
        }

        public Worksheet Worksheet { get { return _worksheet; } }

        public int Row { get { return AreaList[0].Row; } }
        public int Column { get { return AreaList[0].Column; } }
        internal int LastRow { get { return AreaList[0].LastRow; } }
        internal int LastColumn { get { return AreaList[0].LastColumn; } }

        public Range Cells { get { return new Range(_worksheet, AreaList, Counting.Cells); } }
        public Range Rows { get { return new Range(_worksheet, AreaList, Counting.Rows); } }
        public Range Columns { get { return new Range(_worksheet, AreaList, Counting.Columns); } }
        public Areas Areas { get { return new Areas(this); } }

        /// <summary>Cells, rows or columns, as the range was reached through Cells, Rows or Columns.</summary>
        public int Count
        {
            get
            {
                switch (_counting)
                {
                    case Counting.Rows: return LastRow - Row + 1;
                    case Counting.Columns: return LastColumn - Column + 1;
                    default:
                        int count = 0;
                        foreach (Area area in AreaList)
                        {
                            count += (area.LastRow - area.Row + 1) * (area.LastColumn - area.Column + 1);
                        }
                        return count;
                }
            }
        }

        /// <summary>The cell at the 1-based row and column counted from the range's top-left cell.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return get_Offset(Convert.ToInt32(RowIndex) - 1, Convert.ToInt32(ColumnIndex) - 1); }
        }

        public Range get_Offset(object RowOffset, object ColumnOffset)
        {
            // Nothing keeps the result on the sheet here; Excel fails when the offset leaves the
            // worksheet.
            int row = Row + Convert.ToInt32(RowOffset);
            int column = Column + Convert.ToInt32(ColumnOffset);
            return new Range(_worksheet, new Area(row, column, row, column));
        }

        private bool isSingleCell { get { return AreaList.Count == 1 && Row == LastRow && Column == LastColumn; } }

        private Cell topLeft(bool create)
        {
            return _worksheet.GetCell(Row, Column, create);
        }

        private IEnumerable<Cell> cells()
        {
            foreach (Area area in AreaList)
            {
                for (int row = area.Row; row <= area.LastRow; row++)
                {
                    for (int column = area.Column; column <= area.LastColumn; column++)
                    {
                        yield return _worksheet.GetCell(row, column, true);
                    }
                }
            }
        }

        /// <summary>One cell's value, or a 1-based object[rows, columns] of the first area's values.</summary>
        public object Value
        {
            get
            {
                if (isSingleCell)
                {
                    Cell cell = topLeft(false);
                    return cell == null ? null : cell.Value;
                }
                Array values = Array.CreateInstance(typeof(object), new int[] { LastRow - Row + 1, LastColumn - Column + 1 }, new int[] { 1, 1 });
                for (int row = Row; row <= LastRow; row++)
                {
                    for (int column = Column; column <= LastColumn; column++)
                    {
                        Cell cell = _worksheet.GetCell(row, column, false);
                        values.SetValue(cell == null ? null : cell.Value, row - Row + 1, column - Column + 1);
                    }
                }
                return values;
            }
            set
            {
                Array values = value as Array;
                foreach (Cell cell in cells())
                {
                    // An array smaller than the range makes GetValue throw here; Excel fills the
                    // cells beyond the array with #N/A instead.
                    cell.Value = values == null ? value : values.GetValue(cell.Row - Row + values.GetLowerBound(0), cell.Column - Column + values.GetLowerBound(1));
                }
            }
        }

        /// <summary>The cells' number format, or null when they differ.</summary>
        public object NumberFormat
        {
            get
            {
                object format = null;
                foreach (Cell cell in cells())
                {
                    if (format != null && !format.Equals(cell.NumberFormat))
                    {
                        return null;
                    }
                    format = cell.NumberFormat;
                }
                return format;
            }
            set
            {
                foreach (Cell cell in cells())
                {
                    cell.NumberFormat = value == null ? Cell.GeneralFormat : value;
                }
            }
        }

        public Comment Comment
        {
            get
            {
                Cell cell = topLeft(false);
                return cell == null ? null : cell.Comment;
            }
        }

        public Comment AddComment(object Text)
        {
            Cell cell = topLeft(true);
            if (cell.Comment != null)
            {
                throw new InvalidOperationException("The cell already has a comment");
            }
            cell.Comment = new Comment(cell, Convert.ToString(Text));
            return cell.Comment;
        }

        /// <summary>"$A$1:$B$2" (areas joined by ","), or "[Book1]Sheet1!$A$1" when External is true.</summary>
        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            // Only RowAbsolute is read, and it makes rows and columns absolute alike;
            // ColumnAbsolute, ReferenceStyle and RelativeTo are ignored, while Excel applies the
            // two flags separately and writes R1C1 addresses when asked.
            bool absolute = !false.Equals(RowAbsolute);
            StringBuilder address = new StringBuilder();
            foreach (Area area in AreaList)
            {
                address.Append(address.Length > 0 ? "," : "").Append(area.ToAddress(absolute));
            }
            if (true.Equals(External))
            {
                address.Insert(0, "[" + ((Workbook)_worksheet.Parent).Name + "]" + _worksheet.Name + "!");
            }
            return address.ToString();
        }

        public object Select()
        {
            _worksheet.Activate();
            ((Workbook)_worksheet.Parent).Application.Selection = this;
            return true;
        }

        internal static Range Intersect(Range first, Range second)
        {
            if (first.Worksheet != second.Worksheet)
            {
                return null;
            }
            List<Area> overlaps = new List<Area>();
            foreach (Area a in first.AreaList)
            {
                foreach (Area b in second.AreaList)
                {
                    Area overlap = new Area(Math.Max(a.Row, b.Row), Math.Max(a.Column, b.Column), Math.Min(a.LastRow, b.LastRow), Math.Min(a.LastColumn, b.LastColumn));
                    if (overlap.Row <= overlap.LastRow && overlap.Column <= overlap.LastColumn)
                    {
                        overlaps.Add(overlap);
                    }
                }
            }
            return overlaps.Count == 0 ? null : new Range(first.Worksheet, overlaps);
        }

        internal static Range Union(Range first, Range second)
        {
            if (first.Worksheet != second.Worksheet)
            {
                throw new ArgumentException("Union of ranges on different sheets");
            }
            List<Area> areas = new List<Area>(first.AreaList);
            areas.AddRange(second.AreaList);
            return new Range(first.Worksheet, areas);
        }
    }
}
