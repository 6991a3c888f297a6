/*
 * Shows an Outlook adjoining form region for mail items that reveals a lock icon when an
 * encryption-pending header is present, and a certificate icon with a "Signed by" sender label
 * when a signed header is present. The region stays hidden for mail without either marker.
 * InitializeComponent builds the controls and wires the Showing and Closed handlers.
 * InitializeManifest keeps the region out of compose windows and the reading pane.
 */
namespace DominoAddin
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    [System.ComponentModel.ToolboxItemAttribute(false)]
    partial class MailSecurityFormRegion : Microsoft.Office.Tools.Outlook.FormRegionBase
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelMailSignatureInfo;
        private System.Windows.Forms.PictureBox EncryptionStatusIcon;
        private System.Windows.Forms.PictureBox SignatureStatusIcon;

        private void MailSecurityFormRegion_FormRegionShowing(object sender, System.EventArgs e)
        {

            bool EncryptionFlagState = false;
            bool SignatureFlagState = false;
            labelMailSignatureInfo.Text = "";
            // Hidden by default, so only mail with a marker ever shows the region.
            this.Visible = false;
            Microsoft.Office.Interop.Outlook.MailItem mailItem = this.OutlookItem as Microsoft.Office.Interop.Outlook.MailItem;
            if (mailItem != null)
            {
                // Starts as a string, so when the header read fails the checks below still run and
                // match nothing.
                dynamic headers = "";
                try
                {
                    // Reads the transport message headers through their MAPI property tag.
                    headers = mailItem.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E");
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // sent items and drafts carry no transport headers
                }
                object DominoSecurityFlags = mailItem.UserProperties["DominoSecurityFlags"];
                // the signed marker counts only as a header of its own, not as text inside another header
                bool signedHeader = System.Text.RegularExpressions.Regex.IsMatch(headers, "^X-IBM-SIGNED:", System.Text.RegularExpressions.RegexOptions.Multiline);

                // The region appears when either marker is found, before the individual icons are
                // chosen.
                if (headers.Contains("X-IBM-ENCRYPT-PEND:") || signedHeader || EncryptionFlagState || SignatureFlagState)
                    this.Visible = true;

                // Matches the marker text anywhere in the headers, not only at the start of a
                // line.
                if (headers.Contains("X-IBM-ENCRYPT-PEND") || EncryptionFlagState)
                    EncryptionStatusIcon.Visible = true;

                if (signedHeader || SignatureFlagState)
                {
                    SignatureStatusIcon.Visible = true;
                    labelMailSignatureInfo.Text = "Signed by " + mailItem.SenderName;
                }

                // Reflow makes Outlook lay the region out again after its visibility and contents
                // change.
                this.OutlookFormRegion.Reflow();
            }
        }        

        private void MailSecurityFormRegion_FormRegionClosed(object sender, System.EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelMailSignatureInfo = new System.Windows.Forms.Label();
            this.EncryptionStatusIcon = new System.Windows.Forms.PictureBox();
            this.SignatureStatusIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.EncryptionStatusIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SignatureStatusIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // labelMailSignatureInfo
            // 
            this.labelMailSignatureInfo.AutoSize = true;
            this.labelMailSignatureInfo.Location = new System.Drawing.Point(3, 10);
            this.labelMailSignatureInfo.Name = "labelMailSignatureInfo";
            this.labelMailSignatureInfo.Size = new System.Drawing.Size(0, 13);
            this.labelMailSignatureInfo.TabIndex = 2;
            // 
            // EncryptionStatusIcon
            // 
            this.EncryptionStatusIcon.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.EncryptionStatusIcon.Image = global::DominoAddin.Properties.Resources._lock;
            this.EncryptionStatusIcon.Location = new System.Drawing.Point(386, 6);
            this.EncryptionStatusIcon.Name = "EncryptionStatusIcon";
            this.EncryptionStatusIcon.Size = new System.Drawing.Size(16, 16);
            this.EncryptionStatusIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.EncryptionStatusIcon.TabIndex = 4;
            this.EncryptionStatusIcon.TabStop = false;
            this.EncryptionStatusIcon.Visible = false;
            // 
            // SignatureStatusIcon
            // 
            this.SignatureStatusIcon.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.SignatureStatusIcon.Image = global::DominoAddin.Properties.Resources.cert;
            this.SignatureStatusIcon.Location = new System.Drawing.Point(408, 6);
            this.SignatureStatusIcon.Name = "SignatureStatusIcon";
            this.SignatureStatusIcon.Size = new System.Drawing.Size(16, 16);
            this.SignatureStatusIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.SignatureStatusIcon.TabIndex = 5;
            this.SignatureStatusIcon.TabStop = false;
            this.SignatureStatusIcon.Visible = false;
            // 
            // MailSecurityFormRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SignatureStatusIcon);
            this.Controls.Add(this.EncryptionStatusIcon);
            this.Controls.Add(this.labelMailSignatureInfo);
            this.Name = "MailSecurityFormRegion";
            this.Size = new System.Drawing.Size(432, 29);
            this.FormRegionShowing += new System.EventHandler(this.MailSecurityFormRegion_FormRegionShowing);
            this.FormRegionClosed += new System.EventHandler(this.MailSecurityFormRegion_FormRegionClosed);
            ((System.ComponentModel.ISupportInitialize)(this.EncryptionStatusIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SignatureStatusIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            // Adjoining regions attach beside the standard form; both flags below keep it off
            // compose windows and the reading pane.
            manifest.FormRegionName = "-";
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;
            manifest.ShowInspectorCompose = false;
            manifest.ShowReadingPane = false;
        }
    }
}
