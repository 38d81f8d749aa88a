/*
 * Runs a modal Windows Forms dialog that publishes a worksheet range to chosen contacts through
 * the data store. The constructor takes the store, an optional preselected range and a contact
 * list. On Load, the dialog shows the range address and lists the user, checked and locked, ahead
 * of the other contacts. The range button can replace the range, and the add-contact button
 * appends a checked contact. Publish checks its inputs in a fixed order and calls AddPublication,
 * and the dialog closes with OK only when that call succeeds.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Excel = GarraLix.Excel9.Interop;

namespace GarraLix.Addin
{
	public class PublishDialog : Form
	{
	    private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxCell;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Button _btnSelectRange;
		private System.Windows.Forms.Button _btnPublish;
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.TextBox _txtDescription;
		private System.Windows.Forms.CheckedListBox _checkedListBoxContacts;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button _btnAddNewContact;

		private DataStore _dataStore = null;
		/// <summary>
		/// Stays null until a range is passed in or picked, and Publish refuses to continue while
		/// it is null.
		/// </summary>
		private Excel.Range _selectedRange;
		/// <summary>
		/// Enumerated in Load, so it must not be null by the time the form loads.
		/// </summary>
		private ArrayList _contacts;

		public PublishDialog(DataStore dataStore, Excel.Range selectedRange, ArrayList contacts)
		{
			InitializeComponent();

            // Only the store is required here; a null range is allowed and is caught later by
            // Publish.
            if (dataStore == null)
                throw new ArgumentNullException("dataStore");
            _dataStore = dataStore;

			_selectedRange = selectedRange;
			_contacts = contacts;
		}

	    private void InitializeComponent()
	    {
	        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PublishDialog));
	        this.label3 = new System.Windows.Forms.Label();
            this.textBoxCell = new System.Windows.Forms.TextBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this._txtDescription = new System.Windows.Forms.TextBox();
            this._btnSelectRange = new System.Windows.Forms.Button();
            this._btnPublish = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._checkedListBoxContacts = new System.Windows.Forms.CheckedListBox();
            this.label1 = new System.Windows.Forms.Label();
            this._btnAddNewContact = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(5, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(217, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "Select the range of data to publish:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // textBoxCell
            // 
            this.textBoxCell.Location = new System.Drawing.Point(8, 32);
            this.textBoxCell.Name = "textBoxCell";
            this.textBoxCell.ReadOnly = true;
            this.textBoxCell.Size = new System.Drawing.Size(168, 20);
            this.textBoxCell.TabIndex = 1;
            this.textBoxCell.Text = "";
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(8, 61);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(379, 16);
            this.lblDescription.TabIndex = 6;
            this.lblDescription.Text = "Describe the data being published:";
            // 
            // _txtDescription
            // 
            this._txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._txtDescription.Location = new System.Drawing.Point(8, 80);
            this._txtDescription.Multiline = true;
            this._txtDescription.Name = "_txtDescription";
            this._txtDescription.Size = new System.Drawing.Size(456, 72);
            this._txtDescription.TabIndex = 0;
            this._txtDescription.Text = "";
            // 
            // _btnSelectRange
            // 
            this._btnSelectRange.Location = new System.Drawing.Point(182, 32);
            this._btnSelectRange.Name = "_btnSelectRange";
            this._btnSelectRange.Size = new System.Drawing.Size(32, 21);
            this._btnSelectRange.TabIndex = 2;
            this._btnSelectRange.TabStop = false;
            this._btnSelectRange.Text = ". . .";
            this._btnSelectRange.Click += new System.EventHandler(this._btnSelectRange_Click);
            // 
            // _btnPublish
            // 
            this._btnPublish.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this._btnPublish.Location = new System.Drawing.Point(312, 408);
            this._btnPublish.Name = "_btnPublish";
            this._btnPublish.TabIndex = 2;
            this._btnPublish.Text = "&Publish";
            this._btnPublish.Click += new System.EventHandler(this.buttonPublish_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(392, 408);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "&Cancel";
            // 
            // _checkedListBoxContacts
            // 
            this._checkedListBoxContacts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._checkedListBoxContacts.CheckOnClick = true;
            this._checkedListBoxContacts.Location = new System.Drawing.Point(8, 184);
            this._checkedListBoxContacts.Name = "_checkedListBoxContacts";
            this._checkedListBoxContacts.Size = new System.Drawing.Size(456, 199);
            this._checkedListBoxContacts.TabIndex = 1;
            this._checkedListBoxContacts.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._checkedListBoxContacts_ItemCheck);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 168);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(376, 16);
            this.label1.TabIndex = 10;
            this.label1.Text = "Check the contacts that can use this data:";
            // 
            // _btnAddNewContact
            // 
            this._btnAddNewContact.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this._btnAddNewContact.Location = new System.Drawing.Point(8, 392);
            this._btnAddNewContact.Name = "_btnAddNewContact";
            this._btnAddNewContact.Size = new System.Drawing.Size(147, 23);
            this._btnAddNewContact.TabIndex = 11;
            this._btnAddNewContact.Text = "Add New Contact...";
            this._btnAddNewContact.Click += new System.EventHandler(this._btnAddNewContact_Click);
            // 
            // PublishDialog
            // 
            this.AcceptButton = this._btnPublish;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(474, 440);
            this.Controls.Add(this._btnAddNewContact);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._checkedListBoxContacts);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnPublish);
            this.Controls.Add(this._btnSelectRange);
            this.Controls.Add(this._txtDescription);
            this.Controls.Add(this.textBoxCell);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.label3);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(482, 467);
            this.Name = "PublishDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Publish Data";
            this.Load += new System.EventHandler(this.PublishDialog_Load);
            this.ResumeLayout(false);

	    }

	    /// <summary>
	    /// Each check runs only if the ones before it passed, so the user sees one error at a time.
	    /// The contact check uses &lt;= 1 because the user's own entry can never be unchecked. For
	    /// example, the user plus two contacts gives a count of 3 and no prompt, while the user
	    /// alone gives 1 and asks for confirmation.
	    /// </summary>
	    private void buttonPublish_Click(object sender, EventArgs e)
		{
		    // The Publish button sets no DialogResult, so the dialog stays open when a check fails;
		    // only a successful publish sets it to OK.
		    this.DialogResult = DialogResult.None;
			if (_selectedRange == null)
			{
				MessageBox.Show(this, "Please select the range of data you wish to publish.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (_selectedRange.Areas.Count != 1)
			{
			    MessageBox.Show(this, "When publishing data, you must select a continuous range of cells.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (Utility.IsNullOrEmpty(this._txtDescription.Text))
			{
			    MessageBox.Show(this, "Please enter a description for the data you are publishing, it is very helpful to anyone subscribing to this data.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (_dataStore.ContainsDataType(_selectedRange, CellDataType.Subscription))
			{
			    MessageBox.Show(this, "Unable to publish selected range because it contains Subscriptions.", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (_checkedListBoxContacts.CheckedItems.Count <= 1 && DialogResult.Yes != MessageBox.Show(this, "You have not selected any contacts to have access to the data you are publishing.  If you continue, you are the only user who will be able to subscribe to this data. Do you want to continue publishing this data only to yourself?", "GarraLix", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
			{
			}
			else
			{
				ArrayList contacts = new ArrayList();

				CheckedListBox.CheckedItemCollection items = this._checkedListBoxContacts.CheckedItems;
				for (int i = 0; i < items.Count; i++)
				{
					Contact contact = (Contact)items[i];
					// The owner's email is collected along with the others, since the owner's
					// entry is always checked.
					contacts.Add(contact.Email);
				}

				try
				{
				    using (new WaitCursor()) 
                    {
                        this._dataStore.AddPublication(_selectedRange, this._txtDescription.Text, contacts);
                        // Setting DialogResult on the modal form closes it, and this runs only
                        // after AddPublication returns without throwing.
                        this.DialogResult = DialogResult.OK;
                    }
				}
                catch (GarraLix.Addin.Exceptions.PublicationResultException ex)
                {
                    // DialogResult is still None here, so the dialog stays open and the user can
                    // correct the input and retry.
                    MessageBox.Show(ex.Message, "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
				catch (Exception ex)
				{
                    ClientApplication.ProcessUnhandledException(ex);
				}
			}
		}

		private void _btnSelectRange_Click(object sender, EventArgs e)
		{
		    // The current address text seeds the picker, and a null result leaves the earlier
		    // range unchanged.
		    Excel.Range range = _dataStore.ShowRangePicker(this.textBoxCell.Text);
			if (range != null)
			{
				_selectedRange = range;
				((Excel._Worksheet)_selectedRange.Worksheet).Activate();
				// Excel can only select a range on the active sheet, so the range's sheet is
				// activated first.
				_selectedRange.Select();

				// Builds an absolute A1 address that includes the workbook and sheet, such as
				// [Book1.xls]Sheet1!$A$1:$C$4.
				this.textBoxCell.Text = _selectedRange.get_Address(true, true, Excel.XlReferenceStyle.xlA1, true, ExcelUtilities.MISSING_VALUE);
			}
        }

		private void PublishDialog_Load(object sender, EventArgs e)
		{
			if (_selectedRange != null)
			{
				this.textBoxCell.Text = _selectedRange.get_Address(true, true, Excel.XlReferenceStyle.xlA1, true, ExcelUtilities.MISSING_VALUE);
			}
				
			// Add the user to the list of contacts and select it.
			this._checkedListBoxContacts.Items.Add(_dataStore.User, true);

			// Add the rest of the contacts.
			foreach (Contact contact in _contacts)
			{
				// Skips the user, who is already first in the list, so the user does not appear
				// twice.
				if (!contact.Equals(_dataStore.User))
				{
					this._checkedListBoxContacts.Items.Add(contact, false);
				}
			}
		}

		private void _btnAddNewContact_Click(object sender, EventArgs e)
		{
			using (GarraLix.Addin.AddNewContactDlg dlg = new GarraLix.Addin.AddNewContactDlg(this._dataStore))
			{
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					// A new contact has been added, so add it to the checked list box.
					this._checkedListBoxContacts.Items.Add(dlg.NewContact, true);
				}
			}
		}

		/// <summary>
		/// ItemCheck fires before the change is applied, so resetting NewValue cancels any attempt
		/// to uncheck the user.
		/// </summary>
		private void _checkedListBoxContacts_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// Check if the user has unselected themselves.
            if ( e.CurrentValue == CheckState.Checked &&
                 ( (Contact) this._checkedListBoxContacts.Items[e.Index]).Equals(_dataStore.User))
            {
                // The owner of the publication is always available, so block them unselecting themselves.
                e.NewValue = CheckState.Checked;
                MessageBox.Show(this, "You are the owner of this publication, so it is always available to you.", "GarraLix", MessageBoxButtons.OK);
            }
		}
	}
}
