/*
 * Modal form for editing one publication's description and the contacts who may see it. The
 * constructor fills a checked list with the current user, who starts checked, and every data-store
 * contact. Contacts already linked to the publication start checked. The item-check handler keeps
 * the user from being unchecked. The OK handler validates the input and only then copies the
 * results into the Description and Contacts properties, so callers should read them only after the
 * dialog returns OK.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace GarraLix.Addin
{
	/// <summary>
	/// Summary description for EditPublicationDetailsDialog.
	/// </summary>
	public class EditPublicationDetailsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Source of the current user, the contact list, publication contacts and new contacts.
		/// </summary>
		private DataStore _dataStore;		
		
		/// <summary>
		/// Set only when OK is accepted and null until then.
		/// </summary>
		private string _description;
		/// <summary>
		/// Holds the email of each checked contact, not Contact objects, and is built only on OK.
		/// </summary>
		private System.Collections.ArrayList _contacts;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _textDescription;
		private System.Windows.Forms.CheckedListBox _checkedContacts;
		private System.Windows.Forms.Button _addNewContact;
		private System.Windows.Forms.Button _ok;
		private System.Windows.Forms.Button _cancel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Any failure while loading is reported and turns the result into Cancel, so the caller
		/// sees a cancelled dialog.
		/// </summary>
		public EditPublicationDetailsDialog(GarraLixWebService.Publication publication, DataStore dataStore)
		{
			try
			{
				using(new WaitCursor())
				{
					_dataStore = dataStore;
				
					//
					// Required for Windows Form Designer support
					//
					InitializeComponent();

					// fill out the form with the publications details...
					_textDescription.Text = publication.Description;

					// and request a list of contacts that are associated with the publication
					_checkedContacts.Items.Add (_dataStore.User, true);

					// Copied into an ArrayList so the loop below can use Contains, which compares
					// with Equals.
					Contact[] publicationsContacts = _dataStore.GetPublicationsContacts (publication.PublicationID);
					System.Collections.ArrayList pContacts = new System.Collections.ArrayList();
					foreach (Contact c in publicationsContacts)
					{
						pContacts.Add (c);
					}

					// Next check off those who are subscribed and add the rest to the checked list box
					foreach(Contact contact in _dataStore.Contacts)
					{
						// Skips contacts already in the list, such as the user if the data store
						// also lists them, so nobody appears twice.
						if (false == _checkedContacts.Items.Contains (contact))
						{
							if (pContacts.Contains(contact))
							{
								_checkedContacts.Items.Add(contact, true);
							}
							else
							{
								_checkedContacts.Items.Add(contact);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				ClientApplication.ProcessUnhandledException (ex);
				// Setting DialogResult in the constructor marks the form for cancellation before
				// it is shown.
				DialogResult = DialogResult.Cancel;
			}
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
		
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EditPublicationDetailsDialog));
			this.label1 = new System.Windows.Forms.Label();
			this._textDescription = new System.Windows.Forms.TextBox();
			this._checkedContacts = new System.Windows.Forms.CheckedListBox();
			this._addNewContact = new System.Windows.Forms.Button();
			this._ok = new System.Windows.Forms.Button();
			this._cancel = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Description:";
			// 
			// _textDescription
			// 
			this._textDescription.Location = new System.Drawing.Point(16, 48);
			this._textDescription.Multiline = true;
			this._textDescription.Name = "_textDescription";
			this._textDescription.Size = new System.Drawing.Size(392, 72);
			this._textDescription.TabIndex = 1;
			this._textDescription.Text = "";
			// 
			// _checkedContacts
			// 
			this._checkedContacts.CheckOnClick = true;
			this._checkedContacts.Location = new System.Drawing.Point(16, 144);
			this._checkedContacts.Name = "_checkedContacts";
			this._checkedContacts.Size = new System.Drawing.Size(392, 169);
			this._checkedContacts.TabIndex = 2;
			this._checkedContacts.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this._checkedContacts_ItemCheck);
			// 
			// _addNewContact
			// 
			this._addNewContact.Location = new System.Drawing.Point(16, 321);
			this._addNewContact.Name = "_addNewContact";
			this._addNewContact.Size = new System.Drawing.Size(136, 24);
			this._addNewContact.TabIndex = 3;
			this._addNewContact.Text = "&Add New Contact...";
			this._addNewContact.Click += new System.EventHandler(this._addNewContact_Click);
			// 
			// _ok
			// 
			this._ok.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._ok.Location = new System.Drawing.Point(249, 321);
			this._ok.Name = "_ok";
			this._ok.Size = new System.Drawing.Size(80, 24);
			this._ok.TabIndex = 4;
			this._ok.Text = "&OK";
			this._ok.Click += new System.EventHandler(this._ok_Click);
			// 
			// _cancel
			// 
			this._cancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancel.Location = new System.Drawing.Point(336, 321);
			this._cancel.Name = "_cancel";
			this._cancel.Size = new System.Drawing.Size(72, 24);
			this._cancel.TabIndex = 5;
			this._cancel.Text = "&Cancel";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 128);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(296, 16);
			this.label2.TabIndex = 11;
			this.label2.Text = "Check the contacts that can see this publication:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(392, 16);
			this.label3.TabIndex = 12;
			this.label3.Text = "You can change the publication\'s description and contacts below:";
			// 
			// EditPublicationDetailsDialog
			// 
			this.AcceptButton = this._ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._cancel;
			this.ClientSize = new System.Drawing.Size(416, 352);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._cancel);
			this.Controls.Add(this._ok);
			this.Controls.Add(this._addNewContact);
			this.Controls.Add(this._checkedContacts);
			this.Controls.Add(this._textDescription);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditPublicationDetailsDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Edit Publication";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Null unless the dialog closed through an accepted OK.
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
		}

		public System.Collections.ArrayList Contacts
		{
			get
			{
				return _contacts;
			}
		}

		/// <summary>
		/// A contact created here is added already checked; a cancelled sub-dialog adds nothing.
		/// </summary>
		private void _addNewContact_Click(object sender, System.EventArgs e)
		{
			using (AddNewContactDlg dlg = new AddNewContactDlg(_dataStore))
			{
				if (DialogResult.OK == dlg.ShowDialog())
				{
					_checkedContacts.Items.Add (dlg.NewContact, true);
				}
			}
		}

		private void _ok_Click(object sender, System.EventArgs e)
		{
			// The OK button sets no DialogResult, so the form stays open when a check below fails;
			// it is set to OK only once the input is accepted.
			this.DialogResult = DialogResult.None;

			if (Utility.IsNullOrEmpty(_textDescription.Text))
			{
				MessageBox.Show (this, "Please enter a description for the publication", "GarraLix", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if ((_checkedContacts.CheckedItems.Count <= 1) && (DialogResult.Yes != MessageBox.Show (this, "You have not selected any contacts to have access to the data you are publishing.  If you continue, you are the only user who will be able to subscribe to this data. Do you want to continue?", "GarraLix", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)))
				return;
			else
			{
				// Because the user stays checked, a count of 1 means only the user was checked.
				// The user may confirm that case and reach this point.
				_description = _textDescription.Text;
				
				_contacts = new ArrayList();
				CheckedListBox.CheckedItemCollection coll = _checkedContacts.CheckedItems;
				for(int i=0; i < coll.Count; i++)
				{
					Contact contact = (Contact)coll[i];
					// Example: with the user and one contact checked, this collects two email
					// addresses in list order.
					_contacts.Add(contact.Email);
				}
				
				this.DialogResult = DialogResult.OK;
			}

		}

		private void _checkedContacts_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// Only an uncheck of the user's own item is reversed; checking, and changes to other
			// items, pass through unchanged.
			if (e.CurrentValue == CheckState.Checked && _checkedContacts.Items[e.Index].Equals(_dataStore.User))
			{
				e.NewValue = CheckState.Checked;
				MessageBox.Show (this, "You can not remove yourself from your publication.", "GarraLix", MessageBoxButtons.OK);
			}
		}
	}
}
