/*
 * Fixed-size dialog showing a usage bitmap, a usage text and a server name, each filled in through
 * the three setters. Its one button is both accept and cancel, so Enter and Escape both close it
 * with OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DominoAddin
{
    /// <summary>
    /// Shows the mail quota: the usage bar, the used and allowed sizes and the mail server.
    /// </summary>
    public class QuotaInfoForm : Form
    {
        public QuotaInfoForm()
        {
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);
        }

        /// <summary>
        /// The 74 by 8 picture box keeps the default size mode, so a larger bitmap is clipped, not
        /// scaled.
        /// </summary>
        public void SetImage(Bitmap image)
        {
            this.pictureBoxUsage.Image = image;
        }

        public void SetText(string text)
        {
            this.labelUsageValue.Text = text;
        }

        public void SetServerName(string serverName)
        {
            this.labelServerValue.Text = serverName;
        }

        private void InitializeComponent()
        {
            this.pictureBoxUsage = new System.Windows.Forms.PictureBox();
            this.labelUsage = new System.Windows.Forms.Label();
            this.labelUsageValue = new System.Windows.Forms.Label();
            this.labelServer = new System.Windows.Forms.Label();
            this.labelServerValue = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxUsage)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxUsage
            // 
            this.pictureBoxUsage.Location = new System.Drawing.Point(12, 15);
            this.pictureBoxUsage.Name = "pictureBoxUsage";
            this.pictureBoxUsage.Size = new System.Drawing.Size(74, 8);
            this.pictureBoxUsage.TabIndex = 0;
            this.pictureBoxUsage.TabStop = false;
            // 
            // labelUsage
            // 
            this.labelUsage.AutoSize = true;
            this.labelUsage.Location = new System.Drawing.Point(12, 35);
            this.labelUsage.Name = "labelUsage";
            this.labelUsage.TabIndex = 1;
            this.labelUsage.Text = ThisAddIn.tr("QuotaUsage");
            // 
            // labelUsageValue
            // 
            this.labelUsageValue.AutoSize = true;
            this.labelUsageValue.Location = new System.Drawing.Point(110, 35);
            this.labelUsageValue.Name = "labelUsageValue";
            this.labelUsageValue.TabIndex = 2;
            // 
            // labelServer
            // 
            this.labelServer.AutoSize = true;
            this.labelServer.Location = new System.Drawing.Point(12, 60);
            this.labelServer.Name = "labelServer";
            this.labelServer.TabIndex = 3;
            this.labelServer.Text = ThisAddIn.tr("QuotaServer");
            // 
            // labelServerValue
            // 
            this.labelServerValue.AutoSize = true;
            this.labelServerValue.Location = new System.Drawing.Point(110, 60);
            this.labelServerValue.Name = "labelServerValue";
            this.labelServerValue.TabIndex = 4;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(237, 92);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = ThisAddIn.tr("OK");
            // 
            // QuotaInfoForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(324, 127);
            this.Controls.Add(this.pictureBoxUsage);
            this.Controls.Add(this.labelUsage);
            this.Controls.Add(this.labelUsageValue);
            this.Controls.Add(this.labelServer);
            this.Controls.Add(this.labelServerValue);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QuotaInfoForm";
            this.Text = ThisAddIn.tr("QuotaTitle");
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxUsage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBoxUsage;
        private System.Windows.Forms.Label labelUsage;
        private System.Windows.Forms.Label labelUsageValue;
        private System.Windows.Forms.Label labelServer;
        private System.Windows.Forms.Label labelServerValue;
        private System.Windows.Forms.Button buttonOK;
    }
}
