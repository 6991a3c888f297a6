/*
 * Builds a fixed-size password dialog. The constructor fills the prompt with the user and server
 * names from UserAccount and presets the save box from the stored choice, and after ShowDialog the
 * caller reads getPW and getsavePW.
 */
using System.Windows.Forms;

namespace DominoAddin
{
    /// <summary>
    /// Asks for the Domino internet password, and whether to keep it for the next start.
    /// </summary>
    public class PasswordForm : Form
    {
        public PasswordForm()
        {
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);
            // Set here because InitializeComponent leaves the prompt empty; the format string gets
            // the user name as {0} and the server as {1}.
            this.labelPrompt.Text = string.Format(ThisAddIn.tr("PasswordPrompt"), UserAccount.userName, UserAccount.dominoServer);
            this.checkBoxSavePW.Checked = UserAccount.GetSavePW();
        }

        public string getPW
        {
            get { return this.textBoxPW.Text; }
        }

        public bool getsavePW
        {
            get { return this.checkBoxSavePW.Checked; }
        }

        private void InitializeComponent()
        {
            this.labelPrompt = new System.Windows.Forms.Label();
            this.labelPW = new System.Windows.Forms.Label();
            this.textBoxPW = new System.Windows.Forms.TextBox();
            this.checkBoxSavePW = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.Location = new System.Drawing.Point(12, 12);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(336, 36);
            this.labelPrompt.TabIndex = 0;
            // 
            // labelPW
            // 
            this.labelPW.AutoSize = true;
            this.labelPW.Location = new System.Drawing.Point(12, 59);
            this.labelPW.Name = "labelPW";
            this.labelPW.TabIndex = 1;
            this.labelPW.Text = ThisAddIn.tr("Password");
            // 
            // textBoxPW
            // 
            this.textBoxPW.Location = new System.Drawing.Point(110, 56);
            this.textBoxPW.Name = "textBoxPW";
            this.textBoxPW.Size = new System.Drawing.Size(238, 20);
            this.textBoxPW.TabIndex = 2;
            this.textBoxPW.UseSystemPasswordChar = true;
            // 
            // checkBoxSavePW
            // 
            this.checkBoxSavePW.AutoSize = true;
            this.checkBoxSavePW.Location = new System.Drawing.Point(110, 84);
            this.checkBoxSavePW.Name = "checkBoxSavePW";
            this.checkBoxSavePW.TabIndex = 3;
            this.checkBoxSavePW.Text = ThisAddIn.tr("SavePassword");
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(192, 114);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = ThisAddIn.tr("OK");
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(273, 114);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = ThisAddIn.tr("Cancel");
            // 
            // PasswordForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(360, 149);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.labelPW);
            this.Controls.Add(this.textBoxPW);
            this.Controls.Add(this.checkBoxSavePW);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordForm";
            this.Text = ThisAddIn.tr("PasswordTitle");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelPrompt;
        private System.Windows.Forms.Label labelPW;
        private System.Windows.Forms.TextBox textBoxPW;
        private System.Windows.Forms.CheckBox checkBoxSavePW;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
