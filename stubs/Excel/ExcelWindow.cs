// Stand-in for Excel's main window: the menu bar from the command bars, a File menu, and an
// editable grid of the active sheet whose selection is Application.Selection.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using GarraLix.Excel9.Interop;
using GarraLix.Office9.Interop;
using ExcelApplication = GarraLix.Excel9.Interop.Application;

namespace GarraLix.Excel
{
    public class ExcelWindow : Form
    {
        /// <summary>
        /// Only 30 rows and the ten columns A to J of the active sheet are shown, far fewer than an
        /// Excel sheet holds. showSelection skips selected cells outside them, and address builds
        /// only one-letter column names.
        /// </summary>
        public const int Rows = 30;
        public const int Columns = 10;

        private readonly ExcelApplication _excel;
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly DataGridView _grid = new DataGridView();
        private readonly StatusStrip _status = new StatusStrip();
        private readonly ToolStripStatusLabel _statusLabel = new ToolStripStatusLabel();
        private bool _showingSelection;

        public ExcelWindow(ExcelApplication excel)
        {
            _excel = excel;
            Text = "Microsoft Excel";
            ClientSize = new Size(760, 560);
            StartPosition = FormStartPosition.CenterScreen;

            // This File menu holds only Open, Save, Save As and Exit, fewer commands than Excel's
            // own File menu.
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, delegate { openWorkbook(); });
            file.DropDownItems.Add("&Save", null, delegate { saveWorkbook(false); });
            file.DropDownItems.Add("Save &As...", null, delegate { saveWorkbook(true); });
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, delegate { Close(); });
            _menu.Items.Add(file);
            ToolStripMenuItem window = new ToolStripMenuItem("&Window");
            window.DropDownItems.Add("-");
            window.DropDownOpening += delegate { listWorkbooks(window); };
            _menu.Items.Add(window);
            foreach (CommandBarControl control in excel.CommandBars.ActiveMenuBar.Controls)
            {
                CommandBarPopup popup = control as CommandBarPopup;
                if (popup != null)
                {
                    _menu.Items.Add(menuFor(popup));
                }
            }

            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.AllowUserToResizeRows = false;
            _grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _grid.RowHeadersWidth = 50;
            _grid.ColumnCount = Columns;
            for (int column = 0; column < Columns; column++)
            {
                _grid.Columns[column].HeaderText = ((char)('A' + column)).ToString();
                _grid.Columns[column].SortMode = DataGridViewColumnSortMode.NotSortable;
                _grid.Columns[column].Width = 70;
            }
            _grid.RowCount = Rows;
            for (int row = 0; row < Rows; row++)
            {
                _grid.Rows[row].HeaderCell.Value = (row + 1).ToString();
            }
            _grid.CellEndEdit += new DataGridViewCellEventHandler(cellEdited);
            _grid.SelectionChanged += delegate { selectionFromGrid(); };
            _status.Items.Add(_statusLabel);

            Controls.Add(_grid);
            Controls.Add(_status);
            Controls.Add(_menu);
            MainMenuStrip = _menu;

            _excel.SelectionChanged += delegate { showSelection(); };
            Load += delegate { refreshGrid(); selectionFromGrid(); };
        }

        private CommandBarControl editSensitiveControl()
        {
            return _excel.CommandBars.ActiveMenuBar.FindControl(Type.Missing, CommandBars.EditSensitiveControlId, Type.Missing, Type.Missing, true);
        }

        private ToolStripMenuItem menuFor(CommandBarPopup popup)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(popup.Caption);
            menu.ToolTipText = popup.TooltipText;
            foreach (CommandBarControl control in popup.Controls)
            {
                if (control.BeginGroup && menu.DropDownItems.Count > 0)
                {
                    menu.DropDownItems.Add(new ToolStripSeparator());
                }
                CommandBarButton button = control as CommandBarButton;
                ToolStripMenuItem item = control is CommandBarPopup ? menuFor((CommandBarPopup)control) : new ToolStripMenuItem(control.Caption);
                item.ToolTipText = control.TooltipText;
                item.Tag = control;
                if (button != null)
                {
                    item.Click += delegate { button.Execute(); refreshGrid(); };
                }
                menu.DropDownItems.Add(item);
            }
            // Buttons are enabled and disabled while the program runs; control 18 is disabled while
            // a cell is being edited (Mono raises no CellEndEdit when Escape cancels an edit).
            menu.DropDownOpening += delegate
            {
                editSensitiveControl().Enabled = !_grid.IsCurrentCellInEditMode;
                foreach (ToolStripItem item in menu.DropDownItems)
                {
                    if (item.Tag is CommandBarControl)
                    {
                        item.Enabled = ((CommandBarControl)item.Tag).Enabled;
                    }
                }
            };
            return menu;
        }

        private void listWorkbooks(ToolStripMenuItem window)
        {
            window.DropDownItems.Clear();
            foreach (Workbook workbook in _excel.Workbooks)
            {
                Workbook target = workbook;
                ToolStripMenuItem item = new ToolStripMenuItem(workbook.Name, null, delegate { target.Worksheets[0].Activate(); refreshGrid(); selectionFromGrid(); });
                item.Checked = workbook == _excel.ActiveWorkbook;
                window.DropDownItems.Add(item);
            }
        }

        private Worksheet sheet { get { return _excel.ActiveSheet; } }

        private static string address(int row, int column)
        {
            return ((char)('A' + column)).ToString() + (row + 1);
        }

        private Range cellAt(int row, int column)
        {
            return sheet.get_Range(address(row, column), Type.Missing);
        }

        private void cellEdited(object sender, DataGridViewCellEventArgs e)
        {
            object text = _grid[e.ColumnIndex, e.RowIndex].Value;
            cellAt(e.RowIndex, e.ColumnIndex).Value = Cell.FromInput(Convert.ToString(text, CultureInfo.InvariantCulture));
            refreshGrid();
        }

        /// <summary>Shows the active sheet's values; cells with a comment are tinted and show it as a tooltip.</summary>
        private void refreshGrid()
        {
            Text = "Microsoft Excel - " + _excel.ActiveWorkbook.Name;
            for (int row = 0; row < Rows; row++)
            {
                for (int column = 0; column < Columns; column++)
                {
                    Range range = cellAt(row, column);
                    DataGridViewCell gridCell = _grid[column, row];
                    gridCell.Value = Convert.ToString(range.Value, CultureInfo.InvariantCulture);
                    Comment comment = range.Comment;
                    gridCell.ToolTipText = comment == null ? "" : comment.Text(Type.Missing, Type.Missing, Type.Missing);
                    gridCell.Style.BackColor = comment == null ? Color.Empty : Color.LightYellow;
                }
            }
            showStatus();
        }

        private void selectionFromGrid()
        {
            if (_showingSelection || _grid.SelectedCells.Count == 0)
            {
                return;
            }
            int top = Rows, left = Columns, bottom = 0, right = 0;
            foreach (DataGridViewCell cell in _grid.SelectedCells)
            {
                top = Math.Min(top, cell.RowIndex);
                left = Math.Min(left, cell.ColumnIndex);
                bottom = Math.Max(bottom, cell.RowIndex);
                right = Math.Max(right, cell.ColumnIndex);
            }
            _showingSelection = true;
            _excel.Selection = sheet.get_Range(address(top, left) + ":" + address(bottom, right), Type.Missing);
            _showingSelection = false;
            showStatus();
        }

        /// <summary>Selects in the grid what the add-in selected through Range.Select.</summary>
        private void showSelection()
        {
            Range selection = _excel.Selection as Range;
            if (_showingSelection || selection == null)
            {
                return;
            }
            _showingSelection = true;
            refreshGrid();
            _grid.ClearSelection();
            for (int area = 1; area <= selection.Areas.Count; area++)
            {
                Range cells = selection.Areas[area];
                for (int row = cells.Row; row < cells.Row + cells.Rows.Count && row <= Rows; row++)
                {
                    for (int column = cells.Column; column < cells.Column + cells.Columns.Count && column <= Columns; column++)
                    {
                        _grid[column - 1, row - 1].Selected = true;
                    }
                }
            }
            _showingSelection = false;
            showStatus();
        }

        private void showStatus()
        {
            Range selection = _excel.Selection as Range;
            if (selection == null || selection.Worksheet != sheet)
            {
                _statusLabel.Text = "";
                return;
            }
            Range first = (Range)selection.Cells[1, 1];
            Comment comment = first.Comment;
            _statusLabel.Text = string.Format("{0}   Format: {1}   {2}", selection.get_Address(true, true, XlReferenceStyle.xlA1, false, null),
                first.NumberFormat, comment == null ? "" : "Comment: " + comment.Text(Type.Missing, Type.Missing, Type.Missing).Replace("\n", " | "));
        }

        private void openWorkbook()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Workbooks (*.xml)|*.xml|All files|*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _excel.Workbooks.Open(dialog.FileName);
                    refreshGrid();
                    selectionFromGrid();
                }
            }
        }

        private void saveWorkbook(bool askForName)
        {
            Workbook workbook = _excel.ActiveWorkbook;
            string fileName = workbook.FullName;
            if (askForName || fileName == null)
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = "Workbooks (*.xml)|*.xml|All files|*";
                    dialog.FileName = workbook.Name + ".xml";
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    fileName = dialog.FileName;
                }
            }
            workbook.SaveAs(fileName);
            refreshGrid();
        }
    }
}
