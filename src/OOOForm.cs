/*
 * Edits out of office settings: the constructor fills the controls from an OOOResponse, and after
 * the dialog closes the caller reads the OOO_ properties. Each time is split between a date picker
 * and a combo box of half-hour items, and the static helpers fill those boxes, select the item for
 * a time and read it back. OOO_TimeStart and OOO_TimeEnd rebuild the local date and time and turn
 * it into a UTC string for the server.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace DominoAddin
{
    /// <summary>
    /// Out of office settings: on or off, the period, the reply text and whether people outside
    /// the organisation get it. Times go to the server as UTC strings in DATE_TIME_FORMAT.
    /// </summary>
    public class OOOForm : Form
    {
        // the server's date format, always UTC
        public const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// Start time of day used when the response has no start.
        /// </summary>
        public static readonly TimeSpan nineHours = new TimeSpan(9, 0, 0);

        /// <summary>
        /// Item text of the time pickers, in 24-hour form, so the items run 00:00, 00:30 up to
        /// 23:30.
        /// </summary>
        private const string TIME_PICKER_FORMAT = "HH:mm";

        public OOOForm(OOOResponse oooResponse)
        {
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);

            // The pickers need their items before setValue below, because setValue only selects an
            // item it can find.
            initializeTimePicker(ref this.comboBoxStartTime);
            initializeTimePicker(ref this.comboBoxEndTime);

            // Without a period from the server it starts today at nine and lasts a day.
            DateTime start = DateTime.Today.Add(nineHours);
            DateTime end = start.AddDays(1);
            if (!String.IsNullOrEmpty(oooResponse.start))
            {
                // AssumeUniversal reads the string as UTC and returns it converted to local time,
                // so a server value of 07:00 shows as 09:00 in a UTC+2 zone.
                start = DateTime.ParseExact(oooResponse.start, DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            }
            if (!String.IsNullOrEmpty(oooResponse.end))
            {
                end = DateTime.ParseExact(oooResponse.end, DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            }

            this.checkBoxEnabled.Checked = oooResponse.enabled;
            this.datePickerStart.Value = start.Date;
            setValue(this.comboBoxStartTime, start);
            this.datePickerEnd.Value = end.Date;
            setValue(this.comboBoxEndTime, end);
            this.textBoxMessage.Text = oooResponse.message;
            this.checkBoxOutsideOrg.Checked = oooResponse.sendToExternal;
        }

        public bool OOO_Enabled
        {
            get { return this.checkBoxEnabled.Checked; }
        }

        public string OOO_TimeStart
        {
            get { return toServerTime(this.datePickerStart.Value, this.comboBoxStartTime); }
        }

        public string OOO_TimeEnd
        {
            get { return toServerTime(this.datePickerEnd.Value, this.comboBoxEndTime); }
        }

        public string OOO_Response
        {
            get { return this.textBoxMessage.Text; }
        }

        public bool OOO_OutSideOrg
        {
            get { return this.checkBoxOutsideOrg.Checked; }
        }

        private static string toServerTime(DateTime date, ComboBox timePicker)
        {
            // Joins the picker's date with the time of day of the selected item and drops the date
            // that getValue carries.
            DateTime local = date.Date.Add(getValue(timePicker).TimeOfDay);
            // ToUniversalTime treats the value as local time, so 09:00 in a UTC+2 zone becomes
            // 07:00, and the Z in the format is written as a literal character.
            return local.ToUniversalTime().ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text of the time picker item for the given time of day.
        /// </summary>
        public static string timePickerItem(DateTime time)
        {
            return time.ToString(TIME_PICKER_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fills the picker with the half hours of a day, 00:00 to 23:30.
        /// </summary>
        public static void initializeTimePicker(ref ComboBox picker)
        {
            picker.Items.Clear();
            // Steps 30 minutes at a time from midnight up to, but not including, the next
            // midnight, which gives 48 items.
            for (DateTime t = DateTime.Today; t < DateTime.Today.AddDays(1); t = t.AddMinutes(30))
            {
                picker.Items.Add(timePickerItem(t));
            }
        }

        /// <summary>
        /// Today at the time of the selected item.
        /// </summary>
        public static DateTime getValue(ComboBox picker)
        {
            // The format has no date part, so the result carries today's date; callers use only
            // its TimeOfDay.
            return DateTime.ParseExact(picker.GetItemText(picker.SelectedItem), TIME_PICKER_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Selects the item of the half hour the given time falls in, when the picker has it.
        /// </summary>
        public static void setValue(ComboBox picker, DateTime time)
        {
            // Integer division rounds the minutes down to the half hour, so 14:47 gives 47 / 30 *
            // 30 = 30, which is 14:30; seconds are dropped.
            DateTime halfHour = time.Date.AddHours(time.Hour).AddMinutes(time.Minute / 30 * 30);
            int index = picker.FindStringExact(timePickerItem(halfHour));
            // FindStringExact returns -1 when no item matches, for example when the picker is
            // empty, and the selection then stays as it was.
            if (index != -1)
            {
                picker.SelectedIndex = index;
            }
        }

        private void InitializeComponent()
        {
            this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
            this.labelStart = new System.Windows.Forms.Label();
            this.datePickerStart = new System.Windows.Forms.DateTimePicker();
            this.comboBoxStartTime = new System.Windows.Forms.ComboBox();
            this.labelEnd = new System.Windows.Forms.Label();
            this.datePickerEnd = new System.Windows.Forms.DateTimePicker();
            this.comboBoxEndTime = new System.Windows.Forms.ComboBox();
            this.labelMessage = new System.Windows.Forms.Label();
            this.textBoxMessage = new System.Windows.Forms.TextBox();
            this.checkBoxOutsideOrg = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.AutoSize = true;
            this.checkBoxEnabled.Location = new System.Drawing.Point(12, 12);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.TabIndex = 0;
            this.checkBoxEnabled.Text = ThisAddIn.tr("OOOEnabled");
            // 
            // labelStart
            // 
            this.labelStart.AutoSize = true;
            this.labelStart.Location = new System.Drawing.Point(12, 45);
            this.labelStart.Name = "labelStart";
            this.labelStart.TabIndex = 1;
            this.labelStart.Text = ThisAddIn.tr("OOOStart");
            // 
            // datePickerStart
            // 
            this.datePickerStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.datePickerStart.Location = new System.Drawing.Point(120, 42);
            this.datePickerStart.Name = "datePickerStart";
            this.datePickerStart.Size = new System.Drawing.Size(120, 20);
            this.datePickerStart.TabIndex = 2;
            // 
            // comboBoxStartTime
            // 
            this.comboBoxStartTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStartTime.Location = new System.Drawing.Point(250, 42);
            this.comboBoxStartTime.Name = "comboBoxStartTime";
            this.comboBoxStartTime.Size = new System.Drawing.Size(80, 21);
            this.comboBoxStartTime.TabIndex = 3;
            // 
            // labelEnd
            // 
            this.labelEnd.AutoSize = true;
            this.labelEnd.Location = new System.Drawing.Point(12, 75);
            this.labelEnd.Name = "labelEnd";
            this.labelEnd.TabIndex = 4;
            this.labelEnd.Text = ThisAddIn.tr("OOOEnd");
            // 
            // datePickerEnd
            // 
            this.datePickerEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.datePickerEnd.Location = new System.Drawing.Point(120, 72);
            this.datePickerEnd.Name = "datePickerEnd";
            this.datePickerEnd.Size = new System.Drawing.Size(120, 20);
            this.datePickerEnd.TabIndex = 5;
            // 
            // comboBoxEndTime
            // 
            this.comboBoxEndTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxEndTime.Location = new System.Drawing.Point(250, 72);
            this.comboBoxEndTime.Name = "comboBoxEndTime";
            this.comboBoxEndTime.Size = new System.Drawing.Size(80, 21);
            this.comboBoxEndTime.TabIndex = 6;
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point(12, 105);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.TabIndex = 7;
            this.labelMessage.Text = ThisAddIn.tr("OOOMessage");
            // 
            // textBoxMessage
            // 
            this.textBoxMessage.Location = new System.Drawing.Point(12, 125);
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.textBoxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxMessage.Size = new System.Drawing.Size(396, 100);
            this.textBoxMessage.TabIndex = 8;
            // 
            // checkBoxOutsideOrg
            // 
            this.checkBoxOutsideOrg.AutoSize = true;
            this.checkBoxOutsideOrg.Location = new System.Drawing.Point(12, 235);
            this.checkBoxOutsideOrg.Name = "checkBoxOutsideOrg";
            this.checkBoxOutsideOrg.TabIndex = 9;
            this.checkBoxOutsideOrg.Text = ThisAddIn.tr("OOOOutsideOrg");
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(252, 268);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 10;
            this.buttonOK.Text = ThisAddIn.tr("OK");
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(333, 268);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 11;
            this.buttonCancel.Text = ThisAddIn.tr("Cancel");
            // 
            // OOOForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(420, 303);
            this.Controls.Add(this.checkBoxEnabled);
            this.Controls.Add(this.labelStart);
            this.Controls.Add(this.datePickerStart);
            this.Controls.Add(this.comboBoxStartTime);
            this.Controls.Add(this.labelEnd);
            this.Controls.Add(this.datePickerEnd);
            this.Controls.Add(this.comboBoxEndTime);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.textBoxMessage);
            this.Controls.Add(this.checkBoxOutsideOrg);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OOOForm";
            this.Text = ThisAddIn.tr("OOOTitle");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox checkBoxEnabled;
        private System.Windows.Forms.Label labelStart;
        private System.Windows.Forms.DateTimePicker datePickerStart;
        private System.Windows.Forms.ComboBox comboBoxStartTime;
        private System.Windows.Forms.Label labelEnd;
        private System.Windows.Forms.DateTimePicker datePickerEnd;
        private System.Windows.Forms.ComboBox comboBoxEndTime;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.TextBox textBoxMessage;
        private System.Windows.Forms.CheckBox checkBoxOutsideOrg;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
