/*
 * A dialog for choosing whether a delegate gets calendar or mail access, and at which level.
 * PopulateData turns a DelegateInfo into radio-button choices, and getModificationResult turns the
 * current choices back into a new DelegateInfo. The constructor widens the layout to fit the
 * explanation labels and hides every access option. Checking a component button (calendar or mail)
 * fires its handler, which shows that component's access options and resets the selection to Read.
 */
using System;
using System.Windows.Forms;

namespace DominoAddin {
    public partial class DelegatePrivilegesForm : Form {

        /// <summary>
        /// Set only by PopulateData and copied unchanged into the result, so it stays null if
        /// PopulateData is never called.
        /// </summary>
        private string userName;

        public DelegatePrivilegesForm() {

            InitializeComponent();
            ThisAddIn.setupDialogBox(this);

            // These four access options are disabled here and nowhere re-enabled in this class,
            // but code can still check them, as PopulateData and the handlers do.
            radioButtonCC.Enabled = true;
            radioButtonAccessRead.Enabled = radioButtonAccessRC.Enabled = radioButtonAccessRCD.Enabled =
                radioButtonAccessRCE.Enabled = false;

            // Example: a group box 300 wide and a longest label preferring 340 give delta 46, so
            // both boxes and the form grow by 46 and OK/Cancel shift right by 46 to keep their
            // place at the right edge.
            int anchor = groupBoxAccess.Width;
            int want = Math.Max(labelAccessExpl.PreferredWidth, labelComponentsExpl.PreferredWidth);
            if (want > anchor) {
                int delta = want - anchor + 6;

                groupBoxAccess.Width += delta;
                groupBoxComponents.Width += delta;
                this.Width += delta;

                System.Drawing.Point p = buttonOK.Location;
                p.X = p.X + delta;
                buttonOK.Location = p;
                p = buttonCancel.Location;
                p.X = p.X + delta;
                buttonCancel.Location = p;
                this.Refresh();
            }

            // Access options stay hidden until a component button is checked.
            UncheckAll();
        }

        internal void PopulateData(DelegateInfo di) {
            userName = di.getUserId();
            // Setting radioButtonCC.Checked fires its handler, which selects Read, so checking All
            // must come afterwards to override it; create alone is enough to pick All.
            if (di.access.what.Equals("calendar")) {
                radioButtonCC.Checked = true;
                if (di.access.create) {
                    radioButtonAccessAll.Checked = true;
                }
            }
            // Tests run from most to fewest rights because a full set would also match the shorter
            // conditions; create plus edit without delete picks RCE, and without create the
            // handler's Read stays selected.
            if (di.access.what.Equals("mail")) {
                radioButtonMCC.Checked = true;
                if (di.access.create && di.access.delete && di.access.edit) {
                    radioButtonAccessMailAll.Checked = true;
                } else if (di.access.create && di.access.delete) {
                    radioButtonAccessRCD.Checked = true;
                } else if (di.access.edit && di.access.create) {
                    radioButtonAccessRCE.Checked = true;
                } else if (di.access.create) {
                    radioButtonAccessRC.Checked = true;
                }
            }
        }

        /// <summary>
        /// Read is always true; create, edit and delete follow the selected access button and are
        /// left at their defaults for Read. Returns null when neither component is checked.
        /// </summary>
        internal DelegateInfo getModificationResult() {
            DelegateInfo result = new DelegateInfo();
            result.access = new DelegateInfo.DelegateAccess();
            result.access.read = true;
            result.setUserId(userName);
            if (radioButtonCC.Checked) {
                result.access.what = "calendar";
                if (radioButtonAccessAll.Checked) {
                    result.access.create = result.access.edit = result.access.delete = true;
                }
            } else if (radioButtonMCC.Checked) {
                result.access.what = "mail";
                if (radioButtonAccessMailAll.Checked) {
                    result.access.create = result.access.edit = result.access.delete = true;
                } else if (radioButtonAccessRCD.Checked) {
                    result.access.create = result.access.delete = true;
                } else if (radioButtonAccessRCE.Checked) {
                    result.access.create = result.access.edit = true;
                } else if (radioButtonAccessRC.Checked) {
                    result.access.create = true;
                }
            } else {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Unchecks and hides all six access options.
        /// </summary>
        private void UncheckAll() {
            radioButtonAccessRead.Checked = false;
            radioButtonAccessRCD.Checked = false;
            radioButtonAccessMailAll.Checked = false;
            radioButtonAccessRCE.Checked = false;
            radioButtonAccessRC.Checked = false;
            radioButtonAccessAll.Checked = false;
            radioButtonAccessRead.Visible = false;
            radioButtonAccessRCD.Visible = false;
            radioButtonAccessMailAll.Visible = false;
            radioButtonAccessRCE.Visible = false;
            radioButtonAccessRC.Visible = false;
            radioButtonAccessAll.Visible = false;
        }

        /// <summary>
        /// Mail offers Read, RC, RCD, RCE and MailAll but hides All; any earlier access choice is
        /// replaced by Read. The unchecked event from the other component button is ignored.
        /// </summary>
        private void radioButtonMCC_CheckedChanged(object sender, EventArgs e) {
            RadioButton rb = sender as RadioButton;
            if (rb.Checked) {
                radioButtonAccessRead.Visible = true;
                radioButtonAccessRCD.Visible = true;
                radioButtonAccessMailAll.Visible = true;
                radioButtonAccessRCE.Visible = true;
                radioButtonAccessRC.Visible = true;
                radioButtonAccessAll.Visible = false;
                radioButtonAccessRead.Checked = true;
                radioButtonAccessRCD.Checked = false;
                radioButtonAccessMailAll.Checked = false;
                radioButtonAccessRCE.Checked = false;
                radioButtonAccessRC.Checked = false;
                radioButtonAccessAll.Checked = false;
            }
        }

        /// <summary>
        /// Calendar offers only Read and All.
        /// </summary>
        private void radioButtonCC_CheckedChanged(object sender, EventArgs e) {
            RadioButton rb = sender as RadioButton;
            if (rb.Checked) {
                radioButtonAccessRead.Visible = true;
                radioButtonAccessRCD.Visible = false;
                radioButtonAccessMailAll.Visible = false;
                radioButtonAccessRCE.Visible = false;
                radioButtonAccessRC.Visible = false;
                radioButtonAccessAll.Visible = true;
                radioButtonAccessRead.Checked = true;
                radioButtonAccessRCD.Checked = false;
                radioButtonAccessMailAll.Checked = false;
                radioButtonAccessRCE.Checked = false;
                radioButtonAccessRC.Checked = false;
                radioButtonAccessAll.Checked = false;
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {

            string path = SharedRibbon.getCurrentLanguageHelpPath();
            string arg = "::/usr_mail_deleg.html";
            HelpProvider help = new HelpProvider();
            try {
                help.HelpNamespace = path;
                help.SetHelpNavigator(this, HelpNavigator.Topic);
                string url = "mk:@MSITStore:" + path + arg;
                Help.ShowHelp(this, help.HelpNamespace, HelpNavigator.Topic, url);
                TraceMsg.Verbose("Help topic URL: " + url);
            }
            finally {
                help.Dispose();
            }
        }
    }
}
