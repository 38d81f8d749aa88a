/*
 * Options dialog that edits two sync flags in Preferences and lists the stored contacts. Load
 * copies the flags into the checkboxes and fills the list from DataStore, sorted by name and
 * without the current user. Each checkbox change writes its flag and saves Preferences at once, so
 * there is no separate apply step, and Close just ends the dialog with OK. New contacts come from
 * AddNewContactDlg and are inserted and selected in the list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace GarraLix.Addin
{
	/// <summary>
	/// Summary description for OptionsDialog.
	/// </summary>
	public class OptionsDialog : System.Windows.Forms.Form
	{		
		private DataStore _dataStore = null;
        private Preferences _preferences;

		#region Win Form Designer
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button _btnClose;
		private System.Windows.Forms.ListView _listViewContacts;
		private System.Windows.Forms.Button _btnAddNewContact;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox _checkBoxUpdateOnOpen;
		private System.Windows.Forms.CheckBox _checkBoxUpdateOnSave;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
        #endregion

        public OptionsDialog(DataStore dataStore, Preferences preferences)
		{
			InitializeComponent();

            if (dataStore == null) throw new ArgumentNullException("dataStore");

			_dataStore = dataStore;
            _preferences = preferences;
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OptionsDialog));
            this._btnClose = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._checkBoxUpdateOnOpen = new System.Windows.Forms.CheckBox();
            this._checkBoxUpdateOnSave = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this._listViewContacts = new System.Windows.Forms.ListView();
            this._btnAddNewContact = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // _btnClose
            // 
            this._btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnClose.Location = new System.Drawing.Point(264, 343);
            this._btnClose.Name = "_btnClose";
            this._btnClose.TabIndex = 1;
            this._btnClose.Text = "&Close";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._checkBoxUpdateOnOpen);
            this.groupBox1.Controls.Add(this._checkBoxUpdateOnSave);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(328, 80);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Synchronize Options";
            // 
            // _checkBoxUpdateOnOpen
            // 
            this._checkBoxUpdateOnOpen.Checked = true;
            this._checkBoxUpdateOnOpen.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkBoxUpdateOnOpen.Location = new System.Drawing.Point(16, 48);
            this._checkBoxUpdateOnOpen.Name = "_checkBoxUpdateOnOpen";
            this._checkBoxUpdateOnOpen.Size = new System.Drawing.Size(296, 24);
            this._checkBoxUpdateOnOpen.TabIndex = 1;
            this._checkBoxUpdateOnOpen.Text = "U&pdate subscriptions on open";
            this.toolTip1.SetToolTip(this._checkBoxUpdateOnOpen, "When checked, you will be prompted to update data for all subscriptions when open" +
                    "ing a workbook");
            this._checkBoxUpdateOnOpen.CheckedChanged += new System.EventHandler(this._checkBoxUpdateOnOpen_CheckedChanged);
            // 
            // _checkBoxUpdateOnSave
            // 
            this._checkBoxUpdateOnSave.Checked = true;
            this._checkBoxUpdateOnSave.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkBoxUpdateOnSave.Location = new System.Drawing.Point(16, 16);
            this._checkBoxUpdateOnSave.Name = "_checkBoxUpdateOnSave";
            this._checkBoxUpdateOnSave.Size = new System.Drawing.Size(296, 32);
            this._checkBoxUpdateOnSave.TabIndex = 0;
            this._checkBoxUpdateOnSave.Text = "&Update publications on save";
            this.toolTip1.SetToolTip(this._checkBoxUpdateOnSave, "When checked, you will be prompted to publish data for all publications when savi" +
                    "ng a workbook");
            this._checkBoxUpdateOnSave.CheckedChanged += new System.EventHandler(this._checkBoxUpdateOnSave_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this._listViewContacts);
            this.groupBox3.Controls.Add(this._btnAddNewContact);
            this.groupBox3.Location = new System.Drawing.Point(8, 96);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(328, 232);
            this.groupBox3.TabIndex = 15;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Manage Contacts";
            // 
            // _listViewContacts
            // 
            this._listViewContacts.Alignment = System.Windows.Forms.ListViewAlignment.Left;
            this._listViewContacts.FullRowSelect = true;
            this._listViewContacts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._listViewContacts.HideSelection = false;
            this._listViewContacts.Location = new System.Drawing.Point(16, 16);
            this._listViewContacts.MultiSelect = false;
            this._listViewContacts.Name = "_listViewContacts";
            this._listViewContacts.Size = new System.Drawing.Size(296, 176);
            this._listViewContacts.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this._listViewContacts.TabIndex = 0;
            this._listViewContacts.View = System.Windows.Forms.View.Details;
            // 
            // _btnAddNewContact
            // 
            this._btnAddNewContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnAddNewContact.Location = new System.Drawing.Point(16, 200);
            this._btnAddNewContact.Name = "_btnAddNewContact";
            this._btnAddNewContact.Size = new System.Drawing.Size(136, 23);
            this._btnAddNewContact.TabIndex = 1;
            this._btnAddNewContact.Text = "&Add New Contact...";
            this._btnAddNewContact.Click += new System.EventHandler(this._btnAddNewContact_Click);
            // 
            // OptionsDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(346, 375);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Options";
            this.Load += new System.EventHandler(this.OptionsDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		private void _btnAddNewContact_Click(object sender, System.EventArgs e)
		{
			using (AddNewContactDlg addNewContactDlg = new AddNewContactDlg(_dataStore))
			{
				// Nothing is added when the child dialog is cancelled; otherwise the item shows
				// the contact's ToString text and its Tag keeps the Contact object.
				if(addNewContactDlg.ShowDialog() == DialogResult.OK)
				{
					ListViewItem newContactItem = new ListViewItem(addNewContactDlg.NewContact.ToString());
					newContactItem.Tag = addNewContactDlg.NewContact;
					_listViewContacts.Items.Add(newContactItem);
					_listViewContacts.Sort();
					newContactItem.Selected = true;
				}
			}
		}


		private void _checkBoxUpdateOnSave_CheckedChanged(object sender, System.EventArgs e)
		{
            _preferences.UpdatePublicationsOnSave = _checkBoxUpdateOnSave.Checked;
            _preferences.Save();
		}

		private void _checkBoxUpdateOnOpen_CheckedChanged(object sender, System.EventArgs e)
		{
            _preferences.UpdateSubscriptionsOnOpen = _checkBoxUpdateOnOpen.Checked;
            _preferences.Save();
		}

		/// <summary>
		/// The designer starts both boxes checked, so assigning a false preference here raises
		/// CheckedChanged, which writes the same value back and saves the file.
		/// </summary>
		private void OptionsDialog_Load(object sender, System.EventArgs e)
		{
            // Init checkboxes from preferences
            _checkBoxUpdateOnOpen.Checked = _preferences.UpdateSubscriptionsOnOpen;
            _checkBoxUpdateOnSave.Checked = _preferences.UpdatePublicationsOnSave;

			// Now add the contacts from the datastore to the list view control...
			ArrayList contacts = _dataStore.Contacts;
			contacts.Sort(new DataStore.SortByName());

			_listViewContacts.BeginUpdate();
			try
			{
				// One header-less column takes 98% of the list width, e.g. a 296-pixel list gives
				// (int)290.08 = 290.
				_listViewContacts.Columns.Add("Contacts", (int) (0.98 * _listViewContacts.Width), HorizontalAlignment.Left);
				
				foreach(Contact c in contacts)
				{
					// don't add the current user to the list
					if(!c.Equals(_dataStore.User))
					{
						ListViewItem item = new ListViewItem(c.ToString());
						item.Tag = c;

						_listViewContacts.Items.Add(item);
					}

				}
			}
			finally
			{
				_listViewContacts.EndUpdate();
			}
		}
	}
}
