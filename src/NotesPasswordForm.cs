/*
 * Builds a fixed-size dialog with a masked text box; after ShowDialog the caller reads getPW, and
 * the result is DialogResult.OK from OK or Enter, or Cancel from Cancel or Escape.
 */
using System.Windows.Forms;

namespace DominoAddin
{
    /// <summary>
    /// Asks for the Notes ID password that the server needs to encrypt or sign a mail.
    /// </summary>
    public class NotesPasswordForm : Form
    {
        public NotesPasswordForm()
        {
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);
        }

        public string getPW
        {
            get { return this.textBoxPW.Text; }
        }

        private void InitializeComponent()
        {
            this.labelPrompt = new System.Windows.Forms.Label();
            this.textBoxPW = new System.Windows.Forms.TextBox();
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
            this.labelPrompt.Text = ThisAddIn.tr("NotesPasswordPrompt");
            // 
            // textBoxPW
            // 
            this.textBoxPW.Location = new System.Drawing.Point(12, 56);
            this.textBoxPW.Name = "textBoxPW";
            this.textBoxPW.Size = new System.Drawing.Size(336, 20);
            this.textBoxPW.TabIndex = 1;
            this.textBoxPW.UseSystemPasswordChar = true;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(192, 88);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = ThisAddIn.tr("OK");
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(273, 88);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = ThisAddIn.tr("Cancel");
            // 
            // NotesPasswordForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(360, 123);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.textBoxPW);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NotesPasswordForm";
            this.Text = ThisAddIn.tr("NotesPasswordTitle");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelPrompt;
        private System.Windows.Forms.TextBox textBoxPW;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
