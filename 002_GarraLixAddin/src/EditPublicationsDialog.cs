/*
 * Lists the user's publications in open workbooks and lets one be edited or deleted. Loading fills
 * a list view in which each row's Tag holds its Publication object, and later handlers read the
 * object back from there. Edit and double-click both open the detail dialog. The server update
 * runs first, and the row and the local object change only if it succeeds. Delete asks for
 * confirmation, removes the publication from the data store and then from the list, and moves the
 * selection to a neighbouring row.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using GarraLix.Addin.Exceptions;

namespace GarraLix.Addin
{
	public class EditPublicationsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Used for listing, updating and deleting publications.
		/// </summary>
		DataStore _dataStore;

		private System.Windows.Forms.Button _edit;
		private System.Windows.Forms.Button _close;
		private System.Windows.Forms.Label _label1;
		private System.Windows.Forms.ListView _listviewPublications;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button _delete;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public EditPublicationsDialog(DataStore dataStore)
		{
			_dataStore = dataStore;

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
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Edit and Delete start disabled; the selection-changed handler enables them.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditPublicationsDialog));
			this._edit = new System.Windows.Forms.Button();
			this._close = new System.Windows.Forms.Button();
			this._label1 = new System.Windows.Forms.Label();
			this._listviewPublications = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this._delete = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _edit
			// 
			this._edit.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._edit.Location = new System.Drawing.Point(280, 376);
			this._edit.Name = "_edit";
			this._edit.Size = new System.Drawing.Size(80, 24);
			this._edit.TabIndex = 1;
			this._edit.Text = "&Edit";
			this._edit.Enabled = false;
			this._edit.Click += new System.EventHandler(this._edit_Click);
			// 
			// _close
			// 
			this._close.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._close.Location = new System.Drawing.Point(368, 376);
			this._close.Name = "_close";
			this._close.Size = new System.Drawing.Size(80, 24);
			this._close.TabIndex = 2;
			this._close.Text = "&Close";
			// 
			// _label1
			// 
			this._label1.Location = new System.Drawing.Point(8, 8);
			this._label1.Name = "_label1";
			this._label1.Size = new System.Drawing.Size(440, 40);
			this._label1.TabIndex = 3;
			this._label1.Text = "All of your publications within the open workbooks are shown below. You can edit " +
				"any publication by selecting it from the list.";
			// 
			// _listviewPublications
			// 
			this._listviewPublications.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this._listviewPublications.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									 this.columnHeader1,
																									 this.columnHeader2});
			this._listviewPublications.FullRowSelect = true;
			this._listviewPublications.GridLines = true;
			this._listviewPublications.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._listviewPublications.HideSelection = false;
			this._listviewPublications.Location = new System.Drawing.Point(8, 47);
			this._listviewPublications.MultiSelect = false;
			this._listviewPublications.Name = "_listviewPublications";
			this._listviewPublications.Size = new System.Drawing.Size(440, 321);
			this._listviewPublications.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this._listviewPublications.TabIndex = 16;
			this._listviewPublications.View = System.Windows.Forms.View.Details;
			this._listviewPublications.DoubleClick += new System.EventHandler(this._listviewPublications_DoubleClick);
			this._listviewPublications.SelectedIndexChanged += new System.EventHandler(this._listviewPublications_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Description";
			this.columnHeader1.Width = 335;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Size";
			this.columnHeader2.Width = 100;
			// 
			// _delete
			// 
			this._delete.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this._delete.Location = new System.Drawing.Point(8, 376);
			this._delete.Name = "_delete";
			this._delete.Size = new System.Drawing.Size(80, 24);
			this._delete.TabIndex = 17;
			this._delete.Text = "&Delete";
			this._delete.Enabled = false;
			this._delete.Click += new System.EventHandler(this._delete_Click);
			// 
			// EditPublicationsDialog
			// 
			this.AcceptButton = this._edit;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._close;
			this.ClientSize = new System.Drawing.Size(458, 416);
			this.Controls.Add(this._delete);
			this.Controls.Add(this._listviewPublications);
			this.Controls.Add(this._label1);
			this.Controls.Add(this._close);
			this.Controls.Add(this._edit);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(464, 448);
			this.Name = "EditPublicationsDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Edit/Delete Publications";
			this.Load += new System.EventHandler(this.EditPublicationDetails_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// BeginUpdate/EndUpdate wrap the fill so the list redraws once; the finally ensures
		/// EndUpdate runs even on failure.
		/// </summary>
		private void EditPublicationDetails_Load(object sender, System.EventArgs e)
		{
            _listviewPublications.BeginUpdate();
            try
            {
                using (new WaitCursor())
                {
                    ArrayList publicationsInOpenWorkbooks = _dataStore.GetPublicationsInOpenWorkBooks();

                    foreach (GarraLixWebService.Publication p in publicationsInOpenWorkbooks)
                    {
                        // Example: a publication with 10 rows and 3 columns shows "10R X 3C".
                        string sizeText = String.Format("{0}R X {1}C", p.Rows, p.Columns);
                        string[] items = { p.Description, sizeText };
                        ListViewItem viewItem = new ListViewItem(items);
                        // The Tag is how edit and delete get back to the publication for a row.
                        viewItem.Tag = p;
                        _listviewPublications.Items.Add(viewItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // A load failure is reported and the dialog's result becomes Cancel.
                ClientApplication.ProcessUnhandledException(ex);
                DialogResult = DialogResult.Cancel;
            }
			finally
			{
				_listviewPublications.EndUpdate();
			}
		}

		private void _edit_Click(object sender, System.EventArgs e)
		{
			modifySelectedPublication();
		}

		private void _listviewPublications_DoubleClick(object sender, System.EventArgs e)
		{
			modifySelectedPublication();
		}

		/// <summary>
		/// Does nothing unless exactly one row is selected, which MultiSelect=false makes the
		/// normal case.
		/// </summary>
		private void modifySelectedPublication()
		{
			try
			{
				if (_listviewPublications.SelectedItems.Count == 1)
				{
					ListViewItem viewItem = _listviewPublications.SelectedItems[0];
					GarraLixWebService.Publication p = (GarraLixWebService.Publication)viewItem.Tag;					
					using (EditPublicationDetailsDialog dlg = new EditPublicationDetailsDialog (p, _dataStore))
					{
						if (DialogResult.OK == dlg.ShowDialog(this))
						{
                            // UpdatePublication runs before any local change, so a
                            // PublicationResultException leaves the list and the object as they
                            // were. Only that exception type is caught here.
                            using (new WaitCursor())
                            {
                                // update the publication server side
                                _dataStore.UpdatePublication(p, dlg.Description, dlg.Contacts);

                                // update the publication as well as the UI
                                p.Description = dlg.Description;
                                // Only the description column changes; the size text stays as
                                // loaded.
                                viewItem.Text = (string)dlg.Description;
                                viewItem.Selected = true;
                            }
						}
					}
				}
			}
			catch (PublicationResultException ex)
			{
				MessageBox.Show (ex.Message, "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void _listviewPublications_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			_edit.Enabled = _listviewPublications.SelectedItems.Count > 0;
			_delete.Enabled = _listviewPublications.SelectedItems.Count > 0;
		}

		/// <summary>
		/// Reads the first selected row, relying on Delete being enabled only while a row is
		/// selected.
		/// </summary>
		private void _delete_Click(object sender, System.EventArgs e)
		{
			// The index is saved before removal so a neighbouring row can be selected afterwards.
			int selectedIndex = _listviewPublications.SelectedIndices[0];
			ListViewItem viewItem = _listviewPublications.SelectedItems[0];
			GarraLixWebService.Publication publication = (GarraLixWebService.Publication)viewItem.Tag;

			string message = String.Format ("Are you sure you want to delete the '{0}' Publication?{1}If you do, subscribers will no longer be able to receive updates to this publication.", 
				publication.Description, 
				Environment.NewLine);

			if (DialogResult.Yes != MessageBox.Show(message, "GarraLix", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
				return;

			try
			{
				// Deleted from the data store first; if that throws, the row stays in the list.
				_dataStore.DeletePublication (publication);
				_listviewPublications.Items.Remove (viewItem);
				if (_listviewPublications.Items.Count > 0)
				{
					// Example: with 3 rows, deleting index 2 leaves 2 rows, so Min(1, 2) selects
					// index 1, the new last row; deleting index 0 selects the row that moved up
					// into index 0.
					int itemIndex = Math.Min (_listviewPublications.Items.Count - 1, selectedIndex);
					_listviewPublications.Items[itemIndex].Selected = true;
				}
				else
				{
					// With no rows left, both buttons are disabled here because nothing remains to
					// select.
					_delete.Enabled = false;
					_edit.Enabled = false;
				}
			}
			catch (PublicationResultException ex)
			{
				MessageBox.Show (ex.Message, "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
