/*
 * Builds a fixed-size confirmation dialog: OK or Enter returns DialogResult.OK, and Cancel or
 * Escape returns DialogResult.Cancel, for the caller to act on.
 */
using System.Windows.Forms;

namespace DominoAddin
{
    /// <summary>
    /// Asks before the trash is emptied on the server.
    /// </summary>
    public class MailCleanupForm : Form
    {
        public MailCleanupForm()
        {
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);
        }

        private void InitializeComponent()
        {
            this.labelConfirm = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelConfirm
            // 
            this.labelConfirm.Location = new System.Drawing.Point(12, 12);
            this.labelConfirm.Name = "labelConfirm";
            this.labelConfirm.Size = new System.Drawing.Size(336, 50);
            this.labelConfirm.TabIndex = 0;
            this.labelConfirm.Text = ThisAddIn.tr("CleanupConfirm");
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(192, 72);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = ThisAddIn.tr("OK");
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(273, 72);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = ThisAddIn.tr("Cancel");
            // 
            // MailCleanupForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(360, 107);
            this.Controls.Add(this.labelConfirm);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MailCleanupForm";
            this.Text = ThisAddIn.tr("CleanupTitle");
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labelConfirm;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
