using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Outlook;
using System.Linq;

namespace DominoAddin
{
	/// <summary>
	/// Delegate edits are only queued in modifications while the dialog is open; nothing reaches
	/// the server until OK, and Cancel drops the whole queue.
	/// </summary>
	public class DelegationForm : Form
	{
		/// <summary>
		/// Captured on the UI thread in the constructor so that background tasks can post control
		/// updates back to the thread that owns the controls.
		/// </summary>
		SynchronizationContext uiContext = null;
		private IContainer components;
		
		#region windows_stuff
		private System.Windows.Forms.Button buttonAssignDelegatesAdd;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonPermissions;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.TextBox textBoxPermissions;
		
		private void changeButtonsEnableStatus(bool enabled)
		{
			buttonRemove.Enabled = enabled;
			buttonPermissions.Enabled = enabled;
		}
		
		public DelegationForm()
		{
			// The InitializeComponent() call is required for Windows Forms designer support.
			InitializeComponent();
			
			// Remove and Permissions act on the selected row, so they stay disabled until
			// updatePermissionInfoTextBox sees a selection.
			changeButtonsEnableStatus(false);
			
			// We do not want users editing the access box.
			textBoxPermissions.ReadOnly = true;
			
			ThisAddIn.setupDialogBox(this);
			
			// Support RTL lanuages.
			listView1.RightToLeftLayout = GlobalClass.isRTLLocale;
			
			// List view setup.
			listView1.View = View.Details;
			listView1.FullRowSelect = true;
			// The single column fills the list less a small margin, e.g. a list 300 wide gets a
			// column 295 wide.
			listView1.Columns.Add(ThisAddIn.tr("DelegationColumnHeader"), (listView1.Width-5), HorizontalAlignment.Left);
			
			// Capture the UI thread context.
			uiContext = SynchronizationContext.Current;
			
			// The server is queried off the UI thread so the dialog opens at once; on a null
			// result the list just stays empty.
			Task.Factory.StartNew(() => {
			                      	DelegateList dl = getDelegateAccessToOwnMailFile();
			                      	if (dl == null)
			                      	{
			                      		// Early exit.
			                      		return;
			                      	}
			                      	
			                      	// Post runs on the UI thread; BeginUpdate and EndUpdate hold
			                      	// off repainting until every row is in.
			                      	uiContext.Post(unused=>{
			                      	               	listView1.BeginUpdate();
			                      	               	foreach (DelegateInfo d in dl.delegates)
			                      	               	{
			                      	               		// Skip the default
			                      	               		if (!d.type.Equals("default"))
			                      	               		{
			                      	               			ListViewItem item = new ListViewItem();
			                      	               			item.Text = d.getUserId();
			                      	               			listView1.Items.Add(item);
			                      	               		}
			                      	               	}
			                      	               	listView1.EndUpdate();
			                      	               }, null);
			                      });
		}
		
		private void buttonAssignDelegatesAdd_Click(object sender, EventArgs e)
		{
			Microsoft.Office.Interop.Outlook.SelectNamesDialog sd =
				ThisAddIn.GetApplication.Session.GetSelectNamesDialog();
			sd.Caption = ThisAddIn.tr("DelegationAddUsers");
			sd.NumberOfRecipientSelectors = OlRecipientSelectors.olShowTo;
			sd.ToLabel = "&"+ThisAddIn.tr("DelegationAddUsersButton");
			sd.ForceResolution = false;
			sd.Display(); // Display the dialog.
			
			Microsoft.Office.Interop.Outlook.Recipients re = sd.Recipients;
			if (re.Count>0)
			{
				foreach (Microsoft.Office.Interop.Outlook.Recipient do_user in re)
				{
					// Check for duplicates
					bool already_exists = false;
					
					// A recipient whose Name equals the text of an existing row is skipped, so
					// picking the same person twice queues one Add.
					foreach (ListViewItem x in listView1.Items)
					{
						if (x.SubItems[0].Text.Equals(do_user.Name))
						{
							already_exists = true;
							break;
						}
					}
					
					if (already_exists)// Skip to the next Recipient.
					   continue;
					
					// Unresolved recipients are reported and skipped; the rest of the selection is
					// still processed.
					do_user.Resolve();
					if (!do_user.Resolved)
					{
						DelegateAccessAnothersAccountForm.showResolveError(do_user.Name);
						continue;// Skip to the next Recipient.
					}
					
					DelegateInfo di = new DelegateInfo();
					di.access =  new DelegateInfo.DelegateAccess();
					
					Microsoft.Office.Interop.Outlook.AddressEntry ad = do_user.AddressEntry;
					
					// Check to see if the resolved field looks like an email address.  If it is
					// then it is from the domino.<local>.addressbooks we have put in otherwise
					// it was probably from the local
					if (!do_user.Name.Contains('@'))
					{
						di.name = do_user.Name;
						if (ad.DisplayType ==  Microsoft.Office.Interop.Outlook.OlDisplayType.olUser)
						{
							di.type = "person";
						}else if (ad.DisplayType ==  Microsoft.Office.Interop.Outlook.OlDisplayType.olPrivateDistList)
						{
							di.type = "group";
						}else{
						
							string msg = "Unrecognized DisplayType: "+ad.DisplayType;
							Console.WriteLine(msg);
							throw new System.Exception(msg);
						}
					}else{
						// An address with '@' is sent by email only, with name and type left
						// unset.
						di.email = do_user.Address;
					}
					
					// for lack of a better default.
					di.access.read =
						di.access.create =
						di.access.delete =
						di.access.edit = true;
					di.access.what = "mail";
					
					modifications.Add(new ModifiedDelegateInfo(ModificationType.Add, di));
					
					buttonOK.Enabled = true;
					
					ListViewItem item = new ListViewItem();
					item.Text = di.getUserId();
					listView1.Items.Add(item);
				}
			}
			// Do not call Dispose to release the SelectNamesDialog object yet, because the
			// recipients of the dialog box might still need to be
			// called after you have displayed the dialog box.
		}
		
		private void buttonOK_Click(object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			
			// Requests go out in the order the edits were made, so adding and then removing the
			// same user sends a POST and then a DELETE. The request results are not checked; a
			// failed request is logged and the loop goes on.
			foreach (ModifiedDelegateInfo m in modifications)
			{
				TraceMsg.info("Delegation: executing action: "+m.ToString());
				
				switch(m.what)
				{
					case ModificationType.Add:
						requestAddDelegate(m.di);
						break;
						
					case ModificationType.Delete:
						requestDeleteDelegate(m.di);
						break;
						
					case ModificationType.Update:
						requestModifyDelegate(m.di);
						break;
						
					default:
						throw new System.ArgumentException("Unknown modification type: "+m.what);
				}
			}
			this.Cursor = Cursors.Default;
			this.Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		private void buttonPermissions_Click(object sender, EventArgs e)
		{
			DelegatePrivilegesForm dpf = new DelegatePrivilegesForm();
			
			ListView.SelectedListViewItemCollection selected = listView1.SelectedItems;
			
			// Text box may need to be updated, so spawn task to do so.
			if (selected.Count == 1)
			{
				string username = selected[0].SubItems[0].Text;
				
				// The dialog is shown without waiting for this task; the rights arrive through
				// Post while its modal loop is running.
				Task.Factory.StartNew(() => {
				                      	uiContext.Post(unused =>{
				                      	               	this.Cursor = Cursors.WaitCursor;
				                      	               }, null);
				                      	
				                      	DelegateInfo di = getDelegateAccessToOwnMailFile(username);
				                      	if (di != null)
				                      	{
				                      		uiContext.Post(unused =>{
				                      		               	dpf.PopulateData(di);
				                      		               }, null);
				                      	}
				                      	
				                      	uiContext.Post(unused =>{
				                      	               	this.Cursor = Cursors.Default;
				                      	               }, null);
				                      });
			}
			
                        DialogResult dr = dpf.ShowDialog();

                        if (dr == DialogResult.OK)
                        {
                                DelegateInfo dnew = dpf.getModificationResult();
                                
                                if (dnew == null)
                                {
	                                return;
                                }
                                
                                this.Cursor = Cursors.WaitCursor;
                             	
                        	// The current rights come from the server, or from a pending Add. An
                        	// Update is queued only when they are found and differ, and it keeps the
                        	// old entry's type.
                        	DelegateInfo dold = getDelegateAccessToOwnMailFile(dnew.getUserId());
                        	
                                if (dold != null && !dold.access.SameAs(dnew.access))
                                {
                                	// Preserve type.
                                	dnew.type = dold.type;
                                	
                                	// Assume that updating a username only is an update, versus
                                	// adding a user.
                                	modifications.Add(new ModifiedDelegateInfo(ModificationType.Update, dnew));
                                	
                                	buttonOK.Enabled = true;
                                }
                                
                                this.Cursor = Cursors.Default;
                        }
		}
		#endregion
		
		enum ModificationType
		{
			Add, Delete, Update
		}
		
		// Kept track of our changes.
		class ModifiedDelegateInfo
		{
			public ModificationType what {get;set;}
			public DelegateInfo di {get;set;}
			
			public ModifiedDelegateInfo(ModificationType w, DelegateInfo di)
			{
				what = w;
				this.di = di;
			}
			
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				
				switch(what)
				{
					case ModificationType.Add:
						sb.Append("Add ");
						break;
					case ModificationType.Delete:
						sb.Append("Delete ");
						break;
					case ModificationType.Update:
						sb.Append("Update ");
						break;
					default:
						throw new System.Exception("Unknown mod type");
				}
				
				sb.Append(di.getUserId());
				
				return sb.ToString();
			}
		}
		List<ModifiedDelegateInfo> modifications = new List<ModifiedDelegateInfo>();
		
		/// <summary>
		/// POSTs the whole entry to the list URL. When that URL is "disabled", no request is made
		/// and false is returned.
		/// </summary>
		private static bool requestAddDelegate(DelegateInfo di)
		{
			bool rc = true;
			
			// Sanity check to make sure that the current version of Domino server
			// is compatible with this function.
			if (UserAccount.delegatesListURL.Equals("disabled"))
			{
				return false;
			}
			
			try
			{
				string jsonResult = DominoRestServices.Serialize<DelegateInfo>(di);
				DominoRestServices.MakeRestPutRequest(UserAccount.delegatesListURL, jsonResult, "POST", true);
			}
			catch(WebException we)
			{
				string userId = di.getUserId();
				
				DelegateAccessAnothersAccountForm.handleWebException(we,userId, UserAccount.dominoServer);
				rc = false;
			}
			catch(System.Exception ex)
			{
				TraceMsg.Error("Delegation: delegate addition failed: "+ex);
				
				rc = false;
			}
			return rc;
		}
		
		
		/// <summary>
		/// PUTs the full entry to the user's own resource URL, which is built from getUserId.
		/// </summary>
		private static bool requestModifyDelegate(DelegateInfo di)
		{
			bool rc = true;
			
			// Sanity check to make sure that the current version of Domino server
			// is compatible with this function.
			if (UserAccount.delegatesListURL.Equals("disabled"))
			{
				return false;
			}
			
			try
			{
				// PUT requests include the targeted ID at the end of the URL
				string fullUrl = UserAccount.getDelegateResourceUrl(di.getUserId());
				
				// Create the json data we're going to send.
				string jsonResult = DominoRestServices.Serialize<DelegateInfo>(di);
				
				DominoRestServices.MakeRestPutRequest(fullUrl, jsonResult, "PUT", false);
			}
			catch(System.Exception ex)
			{
				TraceMsg.Error("Delegation: delegate modification failed: "+ex);
				rc = false;
			}
			return rc;
		}
		
		/// <summary>
		/// Only the user id is needed; the response is disposed without being read.
		/// </summary>
		private static bool requestDeleteDelegate(DelegateInfo di)
		{
			bool rc = true;
			
			// Sanity check to make sure that the current version of Domino server
			// is compatible with this function.
			if (UserAccount.delegatesListURL.Equals("disabled"))
			{
				return false;
			}
			
			try
			{
				// DELETE requests also include the targeted ID at the end of the URL
				string fullUrl = UserAccount.getDelegateResourceUrl(di.getUserId());
				
				using			(HttpWebResponse resp = DominoRestServices.GetRestResponseFromURL(
				                 	fullUrl, UserAccount.password, false, "DELETE" ))
				{
					// Nothing to do if request was successful
				}
			}
			catch(System.Exception ex)
			{
				TraceMsg.Error("Delegation: delegate deletion failed: "+ex);
				rc = false;
			}
			
			return rc;
		}
		
		/// <summary>
		/// Returns a list of users to whom the user has delegated their email folder,
		/// along with the access that the delegates have.  These changes are instant
		/// on the server (no sync required).
		/// </summary>
		/// <returns>DelegateList if successful or null otherwise</returns>
		internal static DelegateList getDelegateAccessToOwnMailFile()
		{
			DelegateList rc = null;
			
			try
			{
				string fullUrl = UserAccount.delegatesListURL;
				
				rc = DominoRestServices.getRestData<DelegateList>(fullUrl);
			}
			catch(System.ArgumentException ex)
			{
				TraceMsg.Error(ex);
			}
			
			return rc;
		}
		
		/// <summary>
		/// Only pending Add entries are searched, and the first match wins.
		/// </summary>
		private DelegateInfo getDelegateAccessFromModificationList(string userName)
		{
			foreach(ModifiedDelegateInfo mdi in modifications)
			{
				if (mdi.what == ModificationType.Add &&
				    mdi.di.getUserId().Equals(userName))
				{
					return mdi.di;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Provide detailed information for a specific delegate.  This includes
		/// the fine-grained control that the user has to delegate access.
		/// </summary>
		/// <returns>DelegateInfo on success, null on failure</returns>
		internal DelegateInfo getDelegateAccessToOwnMailFile(string userName)
		{
			DelegateList dl = getDelegateAccessToOwnMailFile();
			
			// Check for static info
			if (dl != null)
			{
				foreach(DelegateInfo di in dl.delegates)
				{
					if (di.getUserId() != null && di.getUserId().Equals(userName))
					{
						return di;
					}
				}
			}
			
			// Lastly override with info from any items that we've added
			// to the list, but not yet been saved back to the server.
			return getDelegateAccessFromModificationList(userName);
		}
		
		/// <summary>
		/// Rights are listed in the fixed order read, edit, create, delete, e.g. read and create on
		/// mail give tr("read") + ", " + tr("createAndSend"). No rights give an empty string.
		/// </summary>
		internal static string DelegateInfoToAccessString(DelegateInfo.DelegateAccess di)
		{
			StringBuilder sb = new StringBuilder();
			
			if (di.read)
			{
				sb.Append(ThisAddIn.tr("read"));
			}
			if (di.edit)
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}
				sb.Append(ThisAddIn.tr("edit"));
			}
			if (di.create)
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}
				// Again, Notes class was only one with the "create and send" option
				if (di.what.Equals("mail"))
				{
					sb.Append(ThisAddIn.tr("createAndSend"));
				}else{
					sb.Append(ThisAddIn.tr("create"));
				}
			}
			if (di.delete)
			{
				if (sb.Length > 0)
				{
					sb.Append(", ");
				}
				sb.Append(ThisAddIn.tr("delete"));
			}
			
			return sb.ToString();
		}
		
		private void updatePermissionInfoTextBox()
		{
			ListView.SelectedListViewItemCollection selected = listView1.SelectedItems;
			// Cleared at once so the previous row's rights do not linger while the lookup runs.
			textBoxPermissions.Text = "";
			
			if (selected.Count > 0)
			{
				ListViewItem i = selected[0];
				
				string userName = i.SubItems[0].Text;
				
				changeButtonsEnableStatus(true);
				
				Task.Factory.StartNew(() => {
				                      	DelegateInfo di = getDelegateAccessToOwnMailFile(userName);
				                      	if (di == null)
				                      	{
				                      		// Early exit if things failed.
				                      		return;
				                      	}
				                      	string output = DelegateInfoToAccessString(di.access);
				                      	uiContext.Post(unused =>{
				                      	               	textBoxPermissions.Text = output;
				                      	               }, null);
				                      });
			}else{
				changeButtonsEnableStatus(false);
			}
		}
		
		void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			updatePermissionInfoTextBox();
		}
		
		/// <summary>
		/// Only a Delete carrying the user id is queued; the row disappears now but the server
		/// changes on OK. A user added and removed before OK queues both an Add and a Delete.
		/// </summary>
		void buttonRemove_Click(object sender, EventArgs e)
		{
                        ListView.SelectedListViewItemCollection selected = listView1.SelectedItems;

                        if (selected.Count != 1)
                        {
                                return;
                        }
                        
                        // Remove from GUI (immediate), and our tracking list (so later we can save to DB)
                        DelegateInfo di = new DelegateInfo();
                        di.setUserId(selected[0].SubItems[0].Text);
                        modifications.Add(new ModifiedDelegateInfo(ModificationType.Delete, di));
			
			buttonOK.Enabled = true;
			
			listView1.Items.Remove(selected[0]);
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
                        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DelegationForm));
                        this.buttonAssignDelegatesAdd = new System.Windows.Forms.Button();
                        this.buttonCancel = new System.Windows.Forms.Button();
                        this.label3 = new System.Windows.Forms.Label();
                        this.label1 = new System.Windows.Forms.Label();
                        this.buttonOK = new System.Windows.Forms.Button();
                        this.buttonRemove = new System.Windows.Forms.Button();
                        this.buttonPermissions = new System.Windows.Forms.Button();
                        this.listView1 = new System.Windows.Forms.ListView();
                        this.textBoxPermissions = new System.Windows.Forms.TextBox();
                        this.SuspendLayout();
                        // 
                        // buttonAssignDelegatesAdd
                        // 
                        resources.ApplyResources(this.buttonAssignDelegatesAdd, "buttonAssignDelegatesAdd");
                        this.buttonAssignDelegatesAdd.Name = "buttonAssignDelegatesAdd";
                        this.buttonAssignDelegatesAdd.UseVisualStyleBackColor = true;
                        this.buttonAssignDelegatesAdd.Click += new System.EventHandler(this.buttonAssignDelegatesAdd_Click);
                        // 
                        // buttonCancel
                        // 
                        resources.ApplyResources(this.buttonCancel, "buttonCancel");
                        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.buttonCancel.Name = "buttonCancel";
                        this.buttonCancel.UseVisualStyleBackColor = true;
                        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
                        // 
                        // label3
                        // 
                        resources.ApplyResources(this.label3, "label3");
                        this.label3.Name = "label3";
                        // 
                        // label1
                        // 
                        resources.ApplyResources(this.label1, "label1");
                        this.label1.Name = "label1";
                        // 
                        // buttonOK
                        // 
                        resources.ApplyResources(this.buttonOK, "buttonOK");
                        this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.buttonOK.Name = "buttonOK";
                        this.buttonOK.UseVisualStyleBackColor = true;
                        this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
                        // 
                        // buttonRemove
                        // 
                        resources.ApplyResources(this.buttonRemove, "buttonRemove");
                        this.buttonRemove.Name = "buttonRemove";
                        this.buttonRemove.UseVisualStyleBackColor = true;
                        this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
                        // 
                        // buttonPermissions
                        // 
                        resources.ApplyResources(this.buttonPermissions, "buttonPermissions");
                        this.buttonPermissions.Name = "buttonPermissions";
                        this.buttonPermissions.UseVisualStyleBackColor = true;
                        this.buttonPermissions.Click += new System.EventHandler(this.buttonPermissions_Click);
                        // 
                        // listView1
                        // 
                        resources.ApplyResources(this.listView1, "listView1");
                        this.listView1.HideSelection = false;
                        this.listView1.MultiSelect = false;
                        this.listView1.Name = "listView1";
                        this.listView1.UseCompatibleStateImageBehavior = false;
                        this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
                        // 
                        // textBoxPermissions
                        // 
                        resources.ApplyResources(this.textBoxPermissions, "textBoxPermissions");
                        this.textBoxPermissions.Name = "textBoxPermissions";
                        // 
                        // DelegationForm
                        // 
                        this.AcceptButton = this.buttonOK;
                        resources.ApplyResources(this, "$this");
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                        this.CancelButton = this.buttonCancel;
                        this.Controls.Add(this.textBoxPermissions);
                        this.Controls.Add(this.listView1);
                        this.Controls.Add(this.buttonPermissions);
                        this.Controls.Add(this.buttonRemove);
                        this.Controls.Add(this.buttonOK);
                        this.Controls.Add(this.buttonAssignDelegatesAdd);
                        this.Controls.Add(this.label3);
                        this.Controls.Add(this.label1);
                        this.Controls.Add(this.buttonCancel);
                        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                        this.Name = "DelegationForm";
                        this.ResumeLayout(false);
                        this.PerformLayout();
		}
	}
}
