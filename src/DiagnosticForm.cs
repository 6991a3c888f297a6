/*
 * Shows read-only diagnostic details (add-in version, log file path, Domino server, device ID) and
 * lets the user change the trace level from a combo box. The constructor fills the fields and maps
 * the stored trace level to a localized label. Choosing a new entry writes its index straight back
 * to TraceMsg.TraceLvl. The second button opens the problem-report dialog modally.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace DominoAddin
{
	/// <summary>
	/// Show diagnostic information to user upon request.
	/// </summary>
	public class DiagnosticForm : Form
	{
		public DiagnosticForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			
			ThisAddIn.setupDialogBox(this);
			
			// Populate the diagnostic text boxes
			version_textBox.Text = UserAccount.addinVersion;
			textBox1.Text = TraceMsg.LogFilePath;
			
			// Trace level GUI
			comboBox1.Items.Add(ThisAddIn.tr("TLevelOff"));
			comboBox1.Items.Add(ThisAddIn.tr("TLevelError"));
			comboBox1.Items.Add(ThisAddIn.tr("TLevelWarning"));
			comboBox1.Items.Add(ThisAddIn.tr("TLevelInfo"));
			comboBox1.Items.Add(ThisAddIn.tr("TLevelVerbose"));
			
			String traceLevel;
			
			// TraceLvl may hold either a digit or a level name, and both forms map to the same
			// label. Any other value falls through to Off.
			if (TraceMsg.TraceLvl.Equals("0") || TraceMsg.TraceLvl.Equals("<none>"))
			{
				traceLevel = ThisAddIn.tr("TLevelOff");
			}else if (TraceMsg.TraceLvl.Equals("3") || TraceMsg.TraceLvl.Equals("Info"))
			{
				traceLevel = ThisAddIn.tr("TLevelInfo");
			}else if (TraceMsg.TraceLvl.Equals("2") || TraceMsg.TraceLvl.Equals("Warning"))
			{
				traceLevel = ThisAddIn.tr("TLevelWarning");
			}else if (TraceMsg.TraceLvl.Equals("1") || TraceMsg.TraceLvl.Equals("Error"))
			{
				traceLevel = ThisAddIn.tr("TLevelError");
			}else if (TraceMsg.TraceLvl.Equals("4") || TraceMsg.TraceLvl.Equals("Verbose"))
			{
				traceLevel = ThisAddIn.tr("TLevelVerbose");
			}else{
				traceLevel = ThisAddIn.tr("TLevelOff");// Default
			}
			
			// The current entry is chosen by its text, so this label must exactly match one of the
			// items added above.
			comboBox1.Text = traceLevel;
			
			server_textBox.Text = UserAccount.dominoServer;
			deviceid_textBox.Text = UserAccount.deviceID;
		}
		
		void buttonOK_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		void DiagnosticForm_Shown(object sender, EventArgs e)
		{
			buttonOK.Focus();
		}
		
		void button1_Click(object sender, EventArgs e)
		{
                        // ShowDialog does not dispose the form when it closes, so it is disposed
                        // explicitly once the dialog returns.
                        ReportProblemForm rpf = new ReportProblemForm();
                        
                        // Display the form
                        rpf.ShowDialog();
                        rpf.Dispose();
		}
		
		void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The index is stored as a string, so choosing the Warning entry (index 2) saves "2",
			// one of the forms the constructor recognizes.
			TraceMsg.TraceLvl = comboBox1.SelectedIndex.ToString();
		}
		
		protected override void  Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region windows_stuff
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ComboBox comboBox1;
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
                        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagnosticForm));
                        this.label2 = new System.Windows.Forms.Label();
                        this.label1 = new System.Windows.Forms.Label();
                        this.label7 = new System.Windows.Forms.Label();
                        this.button1 = new System.Windows.Forms.Button();
                        this.buttonOK = new System.Windows.Forms.Button();
                        this.label9 = new System.Windows.Forms.Label();
                        this.textBox1 = new System.Windows.Forms.TextBox();
                        this.label10 = new System.Windows.Forms.Label();
                        this.comboBox1 = new System.Windows.Forms.ComboBox();
                        this.version_textBox = new System.Windows.Forms.TextBox();
                        this.server_textBox = new System.Windows.Forms.TextBox();
                        this.deviceid_textBox = new System.Windows.Forms.TextBox();
                        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
                        this.tableLayoutPanel1.SuspendLayout();
                        this.SuspendLayout();
                        // 
                        // label2
                        // 
                        resources.ApplyResources(this.label2, "label2");
                        this.label2.Name = "label2";
                        // 
                        // label1
                        // 
                        resources.ApplyResources(this.label1, "label1");
                        this.label1.Name = "label1";
                        // 
                        // label7
                        // 
                        resources.ApplyResources(this.label7, "label7");
                        this.label7.Name = "label7";
                        // 
                        // button1
                        // 
                        resources.ApplyResources(this.button1, "button1");
                        this.button1.Name = "button1";
                        this.button1.UseVisualStyleBackColor = true;
                        this.button1.Click += new System.EventHandler(this.button1_Click);
                        // 
                        // buttonOK
                        // 
                        resources.ApplyResources(this.buttonOK, "buttonOK");
                        this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.buttonOK.Name = "buttonOK";
                        this.buttonOK.UseVisualStyleBackColor = true;
                        this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
                        // 
                        // label9
                        // 
                        resources.ApplyResources(this.label9, "label9");
                        this.label9.Name = "label9";
                        // 
                        // textBox1
                        // 
                        this.textBox1.BackColor = System.Drawing.SystemColors.InactiveBorder;
                        this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
                        resources.ApplyResources(this.textBox1, "textBox1");
                        this.textBox1.Name = "textBox1";
                        this.textBox1.ReadOnly = true;
                        // 
                        // label10
                        // 
                        resources.ApplyResources(this.label10, "label10");
                        this.label10.Name = "label10";
                        // 
                        // comboBox1
                        // 
                        resources.ApplyResources(this.comboBox1, "comboBox1");
                        this.comboBox1.FormattingEnabled = true;
                        this.comboBox1.Name = "comboBox1";
                        this.comboBox1.Tag = "";
                        this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
                        // 
                        // version_textBox
                        // 
                        resources.ApplyResources(this.version_textBox, "version_textBox");
                        this.version_textBox.BackColor = System.Drawing.SystemColors.InactiveBorder;
                        this.version_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
                        this.version_textBox.Name = "version_textBox";
                        this.version_textBox.ReadOnly = true;
                        // 
                        // server_textBox
                        // 
                        resources.ApplyResources(this.server_textBox, "server_textBox");
                        this.server_textBox.BackColor = System.Drawing.SystemColors.InactiveBorder;
                        this.server_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
                        this.server_textBox.Name = "server_textBox";
                        this.server_textBox.ReadOnly = true;
                        // 
                        // deviceid_textBox
                        // 
                        resources.ApplyResources(this.deviceid_textBox, "deviceid_textBox");
                        this.deviceid_textBox.BackColor = System.Drawing.SystemColors.InactiveBorder;
                        this.deviceid_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
                        this.deviceid_textBox.Name = "deviceid_textBox";
                        this.deviceid_textBox.ReadOnly = true;
                        // 
                        // tableLayoutPanel1
                        // 
                        resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
                        this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
                        this.tableLayoutPanel1.Controls.Add(this.comboBox1, 1, 3);
                        this.tableLayoutPanel1.Controls.Add(this.deviceid_textBox, 1, 2);
                        this.tableLayoutPanel1.Controls.Add(this.label10, 0, 3);
                        this.tableLayoutPanel1.Controls.Add(this.version_textBox, 1, 0);
                        this.tableLayoutPanel1.Controls.Add(this.server_textBox, 1, 1);
                        this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
                        this.tableLayoutPanel1.Controls.Add(this.label7, 0, 2);
                        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
                        // 
                        // DiagnosticForm
                        // 
                        this.AcceptButton = this.buttonOK;
                        resources.ApplyResources(this, "$this");
                        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                        this.CancelButton = this.buttonOK;
                        this.Controls.Add(this.tableLayoutPanel1);
                        this.Controls.Add(this.textBox1);
                        this.Controls.Add(this.label9);
                        this.Controls.Add(this.buttonOK);
                        this.Controls.Add(this.button1);
                        this.Name = "DiagnosticForm";
                        this.Shown += new System.EventHandler(this.DiagnosticForm_Shown);
                        this.tableLayoutPanel1.ResumeLayout(false);
                        this.tableLayoutPanel1.PerformLayout();
                        this.ResumeLayout(false);
                        this.PerformLayout();
		}
		private System.Windows.Forms.TextBox version_textBox;
		private System.Windows.Forms.TextBox server_textBox;
		private System.Windows.Forms.TextBox deviceid_textBox;
                private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		#endregion
	}
}
