namespace DominoAddin
{
    partial class DelegatePrivilegesForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DelegatePrivilegesForm));
            this.groupBoxComponents = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.labelComponentsExpl = new System.Windows.Forms.Label();
            this.radioButtonCC = new System.Windows.Forms.RadioButton();
            this.radioButtonMCC = new System.Windows.Forms.RadioButton();
            this.groupBoxAccess = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelAccessExpl = new System.Windows.Forms.Label();
            this.radioButtonAccessAll = new System.Windows.Forms.RadioButton();
            this.radioButtonAccessRC = new System.Windows.Forms.RadioButton();
            this.radioButtonAccessRCE = new System.Windows.Forms.RadioButton();
            this.radioButtonAccessMailAll = new System.Windows.Forms.RadioButton();
            this.radioButtonAccessRCD = new System.Windows.Forms.RadioButton();
            this.radioButtonAccessRead = new System.Windows.Forms.RadioButton();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.groupBoxComponents.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBoxAccess.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxComponents
            // 
            this.groupBoxComponents.Controls.Add(this.tableLayoutPanel2);
            this.groupBoxComponents.Controls.Add(this.radioButtonCC);
            this.groupBoxComponents.Controls.Add(this.radioButtonMCC);
            resources.ApplyResources(this.groupBoxComponents, "groupBoxComponents");
            this.groupBoxComponents.Name = "groupBoxComponents";
            this.groupBoxComponents.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.labelComponentsExpl, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // labelComponentsExpl
            // 
            resources.ApplyResources(this.labelComponentsExpl, "labelComponentsExpl");
            this.labelComponentsExpl.Name = "labelComponentsExpl";
            // 
            // radioButtonCC
            // 
            resources.ApplyResources(this.radioButtonCC, "radioButtonCC");
            this.radioButtonCC.Name = "radioButtonCC";
            this.radioButtonCC.UseVisualStyleBackColor = true;
            this.radioButtonCC.CheckedChanged += new System.EventHandler(this.radioButtonCC_CheckedChanged);
            // 
            // radioButtonMCC
            // 
            resources.ApplyResources(this.radioButtonMCC, "radioButtonMCC");
            this.radioButtonMCC.Name = "radioButtonMCC";
            this.radioButtonMCC.UseVisualStyleBackColor = true;
            this.radioButtonMCC.CheckedChanged += new System.EventHandler(this.radioButtonMCC_CheckedChanged);
            // 
            // groupBoxAccess
            // 
            this.groupBoxAccess.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxAccess.Controls.Add(this.radioButtonAccessAll);
            this.groupBoxAccess.Controls.Add(this.radioButtonAccessRC);
            this.groupBoxAccess.Controls.Add(this.radioButtonAccessRCE);
            this.groupBoxAccess.Controls.Add(this.radioButtonAccessMailAll);
            this.groupBoxAccess.Controls.Add(this.radioButtonAccessRCD);
            this.groupBoxAccess.Controls.Add(this.radioButtonAccessRead);
            resources.ApplyResources(this.groupBoxAccess, "groupBoxAccess");
            this.groupBoxAccess.Name = "groupBoxAccess";
            this.groupBoxAccess.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.labelAccessExpl, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labelAccessExpl
            // 
            resources.ApplyResources(this.labelAccessExpl, "labelAccessExpl");
            this.labelAccessExpl.Name = "labelAccessExpl";
            // 
            // radioButtonAccessAll
            // 
            resources.ApplyResources(this.radioButtonAccessAll, "radioButtonAccessAll");
            this.radioButtonAccessAll.Name = "radioButtonAccessAll";
            this.radioButtonAccessAll.TabStop = true;
            this.radioButtonAccessAll.UseVisualStyleBackColor = true;
            // 
            // radioButtonAccessRC
            // 
            resources.ApplyResources(this.radioButtonAccessRC, "radioButtonAccessRC");
            this.radioButtonAccessRC.Name = "radioButtonAccessRC";
            this.radioButtonAccessRC.TabStop = true;
            this.radioButtonAccessRC.UseVisualStyleBackColor = true;
            // 
            // radioButtonAccessRCE
            // 
            resources.ApplyResources(this.radioButtonAccessRCE, "radioButtonAccessRCE");
            this.radioButtonAccessRCE.Name = "radioButtonAccessRCE";
            this.radioButtonAccessRCE.TabStop = true;
            this.radioButtonAccessRCE.UseVisualStyleBackColor = true;
            // 
            // radioButtonAccessMailAll
            // 
            resources.ApplyResources(this.radioButtonAccessMailAll, "radioButtonAccessMailAll");
            this.radioButtonAccessMailAll.Name = "radioButtonAccessMailAll";
            this.radioButtonAccessMailAll.TabStop = true;
            this.radioButtonAccessMailAll.UseVisualStyleBackColor = true;
            // 
            // radioButtonAccessRCD
            // 
            resources.ApplyResources(this.radioButtonAccessRCD, "radioButtonAccessRCD");
            this.radioButtonAccessRCD.Name = "radioButtonAccessRCD";
            this.radioButtonAccessRCD.TabStop = true;
            this.radioButtonAccessRCD.UseVisualStyleBackColor = true;
            // 
            // radioButtonAccessRead
            // 
            resources.ApplyResources(this.radioButtonAccessRead, "radioButtonAccessRead");
            this.radioButtonAccessRead.Name = "radioButtonAccessRead";
            this.radioButtonAccessRead.TabStop = true;
            this.radioButtonAccessRead.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // DelegatePrivilegesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBoxAccess);
            this.Controls.Add(this.groupBoxComponents);
            this.Name = "DelegatePrivilegesForm";
            this.groupBoxComponents.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.groupBoxAccess.ResumeLayout(false);
            this.groupBoxAccess.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxComponents;
        private System.Windows.Forms.RadioButton radioButtonCC;
        private System.Windows.Forms.RadioButton radioButtonMCC;
        private System.Windows.Forms.Label labelComponentsExpl;
        private System.Windows.Forms.GroupBox groupBoxAccess;
        private System.Windows.Forms.RadioButton radioButtonAccessAll;
        private System.Windows.Forms.RadioButton radioButtonAccessRC;
        private System.Windows.Forms.RadioButton radioButtonAccessRCE;
        private System.Windows.Forms.RadioButton radioButtonAccessMailAll;
        private System.Windows.Forms.RadioButton radioButtonAccessRCD;
        private System.Windows.Forms.RadioButton radioButtonAccessRead;
        private System.Windows.Forms.Label labelAccessExpl;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    }
}
