/*
 * Shows a progress dialog that its caller drives: initializeProgressbar sets the item count, each
 * updateProgress call moves the bar one step, and updateState switches between the in-progress and
 * finished texts. The constructor starts it in progress, so Close stays disabled until the caller
 * reports Finished.
 */
using System.Windows.Forms;

namespace DominoAddin
{
    /// <summary>
    /// Shows how far emptying the trash has got; one step per deleted item.
    /// </summary>
    public class MailCleanupProgressForm : Form
    {
        public enum CleanupInfoDialogState
        {
            InProgress,
            Finished
        }

        public MailCleanupProgressForm()
        {
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);
            updateState(CleanupInfoDialogState.InProgress);
        }

        public void initializeProgressbar(int numItems)
        {
            // With Step 1 the bar is full after numItems calls to updateProgress, so 40 items take
            // 40 calls.
            this.progressBar.Maximum = numItems;
            this.progressBar.Value = 0;
        }

        public void updateProgress()
        {
            this.progressBar.PerformStep();
        }

        /// <summary>
        /// While in progress the dialog cannot be closed; when finished the bar is full and Close
        /// is enabled.
        /// </summary>
        public void updateState(CleanupInfoDialogState state)
        {
            bool finished = state == CleanupInfoDialogState.Finished;
            this.labelState.Text = ThisAddIn.tr(finished ? "CleanupFinished" : "CleanupInProgress");
            this.buttonClose.Enabled = finished;
            if (finished)
            {
                // Fills the bar even when fewer steps were taken than items were counted.
                this.progressBar.Value = this.progressBar.Maximum;
            }
            else if (this.Visible)
            {
                this.Activate();
            }
        }

        private void InitializeComponent()
        {
            this.labelState = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelState
            // 
            this.labelState.Location = new System.Drawing.Point(12, 12);
            this.labelState.Name = "labelState";
            this.labelState.Size = new System.Drawing.Size(336, 20);
            this.labelState.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(336, 20);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(273, 72);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = ThisAddIn.tr("Close");
            // 
            // MailCleanupProgressForm
            // 
            this.AcceptButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(360, 107);
            this.Controls.Add(this.labelState);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "MailCleanupProgressForm";
            this.Text = ThisAddIn.tr("CleanupTitle");
            // after Text: a form with neither control box nor text has no caption, so its size
            // would leave the caption out
            this.ControlBox = false;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labelState;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button buttonClose;
    }
}
