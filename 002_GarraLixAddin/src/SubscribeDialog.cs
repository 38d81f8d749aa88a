/*
 * Runs the subscribe dialog. On load it keeps only the top-left cell of the passed selection as
 * the start cell and fills the contact list from the data store. Choosing a contact lists that
 * contact's publications, each fetched with at most a 10 by 10 preview and stored in its list
 * item's Tag. Choosing a publication shows that preview in the grid. Subscribe checks that both a
 * publication and a start cell are chosen, refuses when the publication's area would cover
 * publications, asks before overwriting other data, and closes with OK only after the subscription
 * is added.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GarraLix.Addin.Exceptions;

using Excel = GarraLix.Excel9.Interop;

namespace GarraLix.Addin
{
	/// <summary>
	/// Lets the user pick a contact's publication, preview it, and subscribe it into the sheet
	/// starting at a chosen cell.
	/// </summary>
	public class SubscribeDialog : Form
	{
		// Size of the preview asked from the service for each publication
		private const int PREVIEW_ROWS = 10;
		private const int PREVIEW_COLUMNS = 10;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox _comboContacts;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListView _listviewPublications;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.DataGridView _gridPreview;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBoxCell;
		private System.Windows.Forms.Button _btnSelectRange;
		private System.Windows.Forms.Button _btnSubscribe;
		private System.Windows.Forms.Button _btnCancel;

		private DataStore _dataStore = null;
		private Excel.Application _excelApplication;
		/// <summary>
		/// Null until the caller passes a selection or the user picks a cell; once set it holds a
		/// single cell, the top-left of what was chosen.
		/// </summary>
		private Excel.Range _targetRange;

		/// <summary>
		/// Only dataStore is checked for null; a null selectedRange just leaves the start cell
		/// unset, which Subscribe then reports to the user.
		/// </summary>
		public SubscribeDialog(DataStore dataStore, Excel.Application excelApplication, Excel.Range selectedRange)
		{
			InitializeComponent();

			if (dataStore == null)
				throw new ArgumentNullException("dataStore");
			_dataStore = dataStore;
			_excelApplication = excelApplication;
			_targetRange = selectedRange;
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SubscribeDialog));
			this.label1 = new System.Windows.Forms.Label();
			this._comboContacts = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this._listviewPublications = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label3 = new System.Windows.Forms.Label();
			this._gridPreview = new System.Windows.Forms.DataGridView();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxCell = new System.Windows.Forms.TextBox();
			this._btnSelectRange = new System.Windows.Forms.Button();
			this._btnSubscribe = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(456, 16);
			this.label1.TabIndex = 10;
			this.label1.Text = "Choose the contact whose data you want:";
			//
			// _comboContacts
			//
			this._comboContacts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._comboContacts.Location = new System.Drawing.Point(8, 26);
			this._comboContacts.Name = "_comboContacts";
			this._comboContacts.Size = new System.Drawing.Size(456, 21);
			this._comboContacts.TabIndex = 0;
			this._comboContacts.SelectedIndexChanged += new System.EventHandler(this._comboContacts_SelectedIndexChanged);
			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(456, 16);
			this.label2.TabIndex = 11;
			this.label2.Text = "Choose one of the contact's publications:";
			//
			// _listviewPublications
			//
			this._listviewPublications.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									 this.columnHeader1,
																									 this.columnHeader2});
			this._listviewPublications.FullRowSelect = true;
			this._listviewPublications.GridLines = true;
			this._listviewPublications.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._listviewPublications.HideSelection = false;
			this._listviewPublications.Location = new System.Drawing.Point(8, 74);
			this._listviewPublications.MultiSelect = false;
			this._listviewPublications.Name = "_listviewPublications";
			this._listviewPublications.Size = new System.Drawing.Size(456, 112);
			this._listviewPublications.TabIndex = 1;
			this._listviewPublications.View = System.Windows.Forms.View.Details;
			this._listviewPublications.SelectedIndexChanged += new System.EventHandler(this._listviewPublications_SelectedIndexChanged);
			//
			// columnHeader1
			//
			this.columnHeader1.Text = "Description";
			this.columnHeader1.Width = 350;
			//
			// columnHeader2
			//
			this.columnHeader2.Text = "Size";
			this.columnHeader2.Width = 100;
			//
			// label3
			//
			this.label3.Location = new System.Drawing.Point(8, 194);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(456, 16);
			this.label3.TabIndex = 12;
			this.label3.Text = "Preview:";
			//
			// _gridPreview
			//
			this._gridPreview.AllowUserToAddRows = false;
			this._gridPreview.AllowUserToDeleteRows = false;
			this._gridPreview.Location = new System.Drawing.Point(8, 212);
			this._gridPreview.Name = "_gridPreview";
			this._gridPreview.ReadOnly = true;
			this._gridPreview.RowHeadersWidth = 40;
			this._gridPreview.Size = new System.Drawing.Size(456, 136);
			this._gridPreview.TabIndex = 2;
			this._gridPreview.TabStop = false;
			//
			// label4
			//
			this.label4.Location = new System.Drawing.Point(8, 358);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(456, 16);
			this.label4.TabIndex = 13;
			this.label4.Text = "Place the data in the cells starting at:";
			//
			// textBoxCell
			//
			this.textBoxCell.Location = new System.Drawing.Point(8, 376);
			this.textBoxCell.Name = "textBoxCell";
			this.textBoxCell.ReadOnly = true;
			this.textBoxCell.Size = new System.Drawing.Size(168, 20);
			this.textBoxCell.TabIndex = 3;
			this.textBoxCell.Text = "";
			//
			// _btnSelectRange
			//
			this._btnSelectRange.Location = new System.Drawing.Point(182, 376);
			this._btnSelectRange.Name = "_btnSelectRange";
			this._btnSelectRange.Size = new System.Drawing.Size(32, 21);
			this._btnSelectRange.TabIndex = 4;
			this._btnSelectRange.TabStop = false;
			this._btnSelectRange.Text = ". . .";
			this._btnSelectRange.Click += new System.EventHandler(this._btnSelectRange_Click);
			//
			// _btnSubscribe
			//
			this._btnSubscribe.Location = new System.Drawing.Point(312, 408);
			this._btnSubscribe.Name = "_btnSubscribe";
			this._btnSubscribe.TabIndex = 5;
			this._btnSubscribe.Text = "&Subscribe";
			this._btnSubscribe.Click += new System.EventHandler(this._btnSubscribe_Click);
			//
			// _btnCancel
			//
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Location = new System.Drawing.Point(392, 408);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 6;
			this._btnCancel.Text = "&Cancel";
			//
			// SubscribeDialog
			//
			this.AcceptButton = this._btnSubscribe;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(474, 440);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnSubscribe);
			this.Controls.Add(this._btnSelectRange);
			this.Controls.Add(this.textBoxCell);
			this.Controls.Add(this.label4);
			this.Controls.Add(this._gridPreview);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._listviewPublications);
			this.Controls.Add(this.label2);
			this.Controls.Add(this._comboContacts);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SubscribeDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Subscribe to Data";
			this.Load += new System.EventHandler(this.SubscribeDialog_Load);
			this.ResumeLayout(false);
		}

		private void SubscribeDialog_Load(object sender, EventArgs e)
		{
			if (_targetRange != null)
			{
				// Only the top-left cell matters: the publication's size gives the rest.
				_targetRange = (Excel.Range)_targetRange.Cells[1, 1];
				// External set to true adds the workbook and sheet to the absolute address, for
				// example [Book1]Sheet1!$B$3; this text is also what the range picker is given as
				// its starting value.
				this.textBoxCell.Text = _targetRange.get_Address(true, true, Excel.XlReferenceStyle.xlA1, true, ExcelUtilities.MISSING_VALUE);
			}

			try
			{
				using (new WaitCursor())
				{
					foreach (Contact contact in _dataStore.GetAllUsersPublishingToUser())
					{
						_comboContacts.Items.Add(contact);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure to load contacts is reported, the dialog is set to close as cancelled,
				// and the lists are left empty.
				ClientApplication.ProcessUnhandledException(ex);
				DialogResult = DialogResult.Cancel;
				return;
			}

			if (_comboContacts.Items.Count == 0)
			{
				MessageBox.Show(this, "None of your contacts publishes data to you yet.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				// This raises SelectedIndexChanged, which loads the first contact's publications;
				// with no contacts, the dialog stays open with empty lists after the message.
				_comboContacts.SelectedIndex = 0;
			}
		}

		private void _comboContacts_SelectedIndexChanged(object sender, EventArgs e)
		{
			Contact contact = (Contact)_comboContacts.SelectedItem;
			// EndUpdate sits in the finally block, so the list repaints even when fetching the
			// publications fails.
			_listviewPublications.BeginUpdate();
			try
			{
				_listviewPublications.Items.Clear();
				// Clears the grid, because the previous contact's publication is no longer
				// selected.
				showPreview(null);
				using (new WaitCursor())
				{
					// The limits cap only the preview data returned; p.Rows and p.Columns still
					// give each publication's full size.
					foreach (GarraLixWebService.Publication p in _dataStore.PreviewPublicationsFromContact(contact.Email, PREVIEW_ROWS, PREVIEW_COLUMNS))
					{
						// A publication of 25 rows and 4 columns shows as "25R X 4C".
						string sizeText = String.Format("{0}R X {1}C", p.Rows, p.Columns);
						ListViewItem viewItem = new ListViewItem(new string[] { p.Description, sizeText });
						viewItem.Tag = p;
						_listviewPublications.Items.Add(viewItem);
					}
				}
			}
			catch (Exception ex)
			{
				ClientApplication.ProcessUnhandledException(ex);
			}
			finally
			{
				_listviewPublications.EndUpdate();
			}
		}

		private GarraLixWebService.Publication selectedPublication
		{
			get
			{
				// MultiSelect is off, so the count is 0 or 1; this is null when nothing is
				// selected.
				return _listviewPublications.SelectedItems.Count == 1 ? (GarraLixWebService.Publication)_listviewPublications.SelectedItems[0].Tag : null;
			}
		}

		private void _listviewPublications_SelectedIndexChanged(object sender, EventArgs e)
		{
			showPreview(selectedPublication);
		}

		/// <summary>
		/// Fills the preview grid with the publication's values formatted as the publisher formatted them.
		/// </summary>
		private void showPreview(GarraLixWebService.Publication publication)
		{
			_gridPreview.Rows.Clear();
			// Setting ColumnCount back to 0 removes the previous publication's columns as well as
			// its rows.
			_gridPreview.ColumnCount = 0;
			if (publication == null)
			{
				return;
			}
			// The grid is capped at the preview size; a 25 by 4 publication gives 10 rows and 4
			// columns.
			_gridPreview.ColumnCount = Math.Min(publication.Columns, PREVIEW_COLUMNS);
			_gridPreview.RowCount = Math.Min(publication.Rows, PREVIEW_ROWS);
			for (int column = 0; column < _gridPreview.ColumnCount; column++)
			{
				_gridPreview.Columns[column].HeaderText = (column + 1).ToString();
				_gridPreview.Columns[column].Width = 60;
			}
			for (int row = 0; row < _gridPreview.RowCount; row++)
			{
				_gridPreview.Rows[row].HeaderCell.Value = (row + 1).ToString();
			}
			foreach (GarraLixWebService.CellData cell in publication.Data)
			{
				// Cell rows and columns are 1-based, so a cell at row 3, column 2 lands at grid
				// column index 1, row index 2; cells past the grid's bounds are skipped.
				if (cell.Row <= _gridPreview.RowCount && cell.Column <= _gridPreview.ColumnCount)
				{
					string format = cell.Format == null ? "General" : cell.Format;
					_gridPreview[cell.Column - 1, cell.Row - 1].Value = ExcelUtilities.FormatValue(_excelApplication, cell.Data, format);
				}
			}
		}

		private void _btnSelectRange_Click(object sender, EventArgs e)
		{
			// A null result means the pick was cancelled and the prior cell is kept.
			Excel.Range range = _dataStore.ShowRangePicker(this.textBoxCell.Text);
			if (range != null)
			{
				// Activating the cell's sheet first is needed, because Excel fails to select a
				// range on a sheet that is not active.
				_targetRange = (Excel.Range)range.Cells[1, 1];
				((Excel._Worksheet)_targetRange.Worksheet).Activate();
				_targetRange.Select();

				this.textBoxCell.Text = _targetRange.get_Address(true, true, Excel.XlReferenceStyle.xlA1, true, ExcelUtilities.MISSING_VALUE);
			}
		}

		private void _btnSubscribe_Click(object sender, EventArgs e)
		{
			// The dialog closes only after the subscription has been added.
			this.DialogResult = DialogResult.None;
			GarraLixWebService.Publication publication = selectedPublication;
			if (publication == null)
			{
				MessageBox.Show(this, "Please choose the publication you want to subscribe to.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (_targetRange == null)
			{
				MessageBox.Show(this, "Please select the cell where the data should be placed.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			try
			{
				// The publication's size from the target cell is the area the data will take.
				Excel.Range targetArea = _targetRange.Worksheet.get_Range(_targetRange, _targetRange.get_Offset(publication.Rows - 1, publication.Columns - 1));
				if (_dataStore.ContainsDataType(targetArea, CellDataType.Publication))
				{
					MessageBox.Show(this, "Unable to subscribe to the data here because the cells it needs contain publications.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				// The question is asked only when the area already holds ordinary data; this
				// address leaves out the workbook and sheet, for example $B$3:$D$7.
				if (_dataStore.ContainsDataType(targetArea, CellDataType.ExcelData)
					&& DialogResult.Yes != MessageBox.Show(this, String.Format("The cells {0} already contain data.  Do you want to replace it with the subscribed data?", targetArea.get_Address(true, true, Excel.XlReferenceStyle.xlA1, false, ExcelUtilities.MISSING_VALUE)), "GarraLix", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
				{
					return;
				}

				using (new WaitCursor())
				{
					// Only the start cell and the publication's ID are passed; the publication's
					// size is applied from that cell by the data store.
					_dataStore.AddSubscription(_targetRange, publication.PublicationID);
				}
				this.DialogResult = DialogResult.OK;
			}
			catch (InvalidSubscriptionRangeException ex)
			{
				MessageBox.Show(ex.Message, "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (PublicationResultException ex)
			{
				MessageBox.Show(ex.Message, "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				ClientApplication.ProcessUnhandledException(ex);
			}
		}
	}
}
