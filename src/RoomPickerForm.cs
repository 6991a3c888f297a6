/*
 * Lets the user look up free rooms at a site for one time slot and pick some of them. The
 * constructor fills the time, length and time-zone pickers. Load copies the open appointment's
 * times and starts a thread that fills the site list from a stored '#'-separated string. Every
 * input change calls RefreshListOfAvailableRooms, which reads the inputs, raises requestSeqId and
 * runs a task that waits, queries the free-rooms REST URL and posts the list update back through
 * uiContext; only the newest request may publish. The static savedSettings carries the site and
 * size filter between openings, and callers read results through RP_SelectedRooms,
 * GetSelectedRooms and the time properties.
 */
using System.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Linq;

namespace DominoAddin
{
    public partial class RoomPickerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// UTC offset of this machine's zone on the day the type is first used, computed once for
        /// all instances.
        /// </summary>
        static private TimeSpan localTimeUtcOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Today);

        // this contains zone info as found in windows registry
        private static List<string> timezoneIds = new List<string> {};
        /// <summary>
        /// Its 0 value is Any, so a fresh savedSettings whose filter was never written selects the
        /// "any size" radio button.
        /// </summary>
        enum RoomSizeFilterType {Any = 0, ByNumberOfAttendees = 1 };

        /// <summary>
        /// Lets populateSitesInfo call itself again through Control.Invoke when it is reached from
        /// the sites thread.
        /// </summary>
        private delegate void PopulateSitesInfoCB(string[] allsites);
        /// <summary>
        /// Result of the newest completed query; written by worker tasks under seqIdLock and read
        /// on the UI thread to build the list and to map selected rows back to rooms.
        /// </summary>
        private FreeroomResponse availableRooms;

        object seqIdLock; // protects requestSeqId
        /// <summary>
        /// Raised once per refresh request; a task that sees a value above the one it took knows a
        /// newer request exists and drops its own work.
        /// </summary>
        long requestSeqId;
        /// <summary>
        /// Captured on the UI thread in the constructor so worker code can Post cursor changes,
        /// Close, Refresh and list updates back to it.
        /// </summary>
        System.Threading.SynchronizationContext uiContext; 

        #region save and restore options
        /// <summary>
        /// Static, so the chosen site, zone text and size filter outlive one dialog and are read by
        /// the next instance in the same process.
        /// </summary>
        static UserSettings savedSettings;
        /// <summary>
        /// Guards sitesDataRetrieved and the cursor changes made around the sites load.
        /// </summary>
        private Mutex sitesDataMut;
        bool sitesDataRetrieved;

        /// <summary>
        /// Values written in RoomPickerForm_FormClosing and read by the constructor and
        /// populateSitesInfo.
        /// </summary>
        struct UserSettings
        {
            internal string site;
            internal string timezone;
            internal RoomSizeFilterType typeOfRoomSizeFilter;
        };
        #endregion

        /// <summary>
        /// Appends prefix, name, '=' and value as given, so AddArgument(buf, "site", "A", '?') adds
        /// "?site=A"; any escaping of value is the caller's job.
        /// </summary>
        private static void AddArgument(System.Text.StringBuilder buf, string name, string value, char prefix='&')
        {
            buf.Append(prefix);
            buf.Append(name);
            buf.Append('=');
            buf.Append(value);
        }

        /// <summary>
        /// Builds the query as freeRoomsURL?site=...&amp;start=...&amp;end=...&amp;capacity=...,
        /// with times sent in UTC. An empty or null site throws; any failure of the REST call is
        /// logged and yields null, which the list shows as no rooms.
        /// </summary>
        private static FreeroomResponse findRoom(int capacity, string siteName, System.DateTime startTime, System.DateTime endTime)
        {
            if (siteName == null || siteName.Length == 0)
            {
                throw new System.ArgumentException("site name missing");
            }

            // The site name is escaped with Uri.EscapeDataString because it is user-visible text
            // that may hold spaces or '&'.
            var builder = new System.Text.StringBuilder(UserAccount.freeRoomsURL);
            AddArgument(builder, "site", Uri.EscapeDataString(siteName), '?');
            // The callers already pass UTC values, and ToUniversalTime leaves a value whose Kind
            // is Utc unchanged, so these times are not shifted twice.
            AddArgument(builder, "start", startTime.ToUniversalTime().ToString(OOOForm.DATE_TIME_FORMAT));
            AddArgument(builder, "end", endTime.ToUniversalTime().ToString(OOOForm.DATE_TIME_FORMAT));

            // A capacity of zero or below, including the -1 used when the attendee count is not a
            // number, is sent as 1.
            if (capacity > 0)
            {
                AddArgument(builder, "capacity", System.Convert.ToString(capacity));
            }
            else
            {
                AddArgument(builder, "capacity", "1");
            }

            FreeroomResponse room = null;

            try
            {
                room = DominoRestServices.getRestData<FreeroomResponse>(builder.ToString());
            }
            catch (System.Exception ex)
            {
                TraceMsg.Error(ex);
            }

            return room;
        }

        /// <summary>
        /// Joins the text of each selected row with commas, e.g. "Room A (10),Room B (4)"; with
        /// nothing selected it returns null rather than an empty string.
        /// </summary>
        public string RP_SelectedRooms 
        {
            get
            {
                string selectedRooms = null;
                for(int i=0; i < listView1.SelectedItems.Count; i++)
                {
                    selectedRooms += listView1.SelectedItems[i].Text;
                    if (i+1 < listView1.SelectedItems.Count)
                    {
                        selectedRooms+=",";
                    }

                }
                return selectedRooms;
            }
        }

        // assembles list of all sites.
        internal static List<string> getSites()
        {
            // Returns an empty list on login failure or missing directory data, after showing a
            // message when the directories could not be read.
            List<string> rtnVal = new List<string>();
            DominoDirectories directories = null;

            try
            {
                directories = UserAccount.directories;
            }
            catch(Exception ex)
            {
                TraceMsg.Error(ex);
                // A cancelled login gets an informational prompt instead of the raw exception
                // text.
                if(UserAccount.loginCancelledByUser)
                {
                    ThisAddIn.MessageBoxInfo(ThisAddIn.tr("MustLogin"));
                }
                else
                {
                    ThisAddIn.MessageBoxError(ex.Message);
                }
                return rtnVal;
            }

            if (directories == null)
            {
                return rtnVal;
            }

            bool gotValidData = false;

            foreach (DominoDirectories.directory i in directories.directories)
            {
                // Only the first link of each directory is examined, and only directories whose
                // first link has rel "sites" are queried.
                if (!i.links[0].rel.Equals("sites"))
                {
                    continue;
                }
                var sitesUri = i.links[0].href;
                // A relative href is turned into an absolute URL with the configured protocol and
                // Domino server, e.g. "/sites" becomes protocol + server + "/sites".
                if (!sitesUri.StartsWith("http"))
                    sitesUri = GlobalClass.HTTP_PROTOCOL + UserAccount.dominoServer + sitesUri;

                try
                {
                    // showError is turned off around the call so a failing directory does not pop
                    // an error, and it is turned back on both after success and in the catch.
                    GlobalClass.showError = false;
                    SitesInfo sitesInfo = DominoRestServices.getRestData<SitesInfo>(sitesUri);
                    GlobalClass.showError = true;

                    if (sitesInfo == null)
                    {
                        continue;
                    }
                    foreach (SitesInfo.site j in sitesInfo.sites)
                    {
                        // Set for any site entry, even a blank one, so a directory that answers
                        // with only blank names does not trigger the "no sites" message.
                        gotValidData = true;
                        if(j.displayName.Trim().Length == 0)
                        {
                            continue;
                        }
                        rtnVal.Add(j.displayName);
                    }
                }
                catch(Exception ex)
                {
                    GlobalClass.showError = true;
                    TraceMsg.Error(ex);
                    continue;
                }
            }

            // The error box is shown only when no directory returned any site entry, and never
            // from a background thread.
            if (gotValidData == false && !GlobalClass.isBGThread)
            {
                // we encountered some error
                ThisAddIn.MessageBoxError(ThisAddIn.tr("NoSitesInfo"));
            }

            return rtnVal;
        }

        // generates valid endtime values that are in the future beyond the passed in offset from midnight
        private static void GenerateEndTimeItems(System.TimeSpan startTimeOffset, System.Windows.Forms.ComboBox picker)
        {
            picker.Items.Clear();

            // this is the limit for picker, ok to create new datetime everytime
            // function is called as its rarely called
            System.DateTime endtimePickerLimit;
            // this is offset from midnight
            TimeSpan endtimeOffset;

            // add 1 day as user is allowed to book upto midnight of the next day.  Translate this to what it would look like if its a single day.
            // add 1 second as midnight comes back as 00:00:00 when we subtract
            DateTime today = System.DateTime.Today;
            // The limit is 00:00:01 of tomorrow so that midnight, tomorrow 00:00, still passes the
            // strict less-than test below and is offered as the last end time.
            DateTime sofarinfuture = today.AddDays(1);
            endtimePickerLimit = sofarinfuture.Add(new TimeSpan(0, 0, 1)); // 1 second past midnight

            // Rebuilding the offset from hours, minutes and seconds drops any whole-day part of
            // startTimeOffset.
            endtimeOffset = new TimeSpan(startTimeOffset.Hours, startTimeOffset.Minutes, startTimeOffset.Seconds);
            
            // today with no offset is midnight
            DateTime endTime = System.DateTime.Today.Add(endtimeOffset);
            System.TimeSpan delta = new TimeSpan(0, 30, 0); // 30 min
            endTime = endTime.Add(delta);

            // Produces half-hour steps from start + 30 min up to midnight; for a 09:00 start the
            // items are 09:30, 10:00, ... 23:30, 00:00, and for 23:30 only 00:00.
            while (endTime.CompareTo(endtimePickerLimit) < 0)
            {
                picker.Items.Add(OOOForm.timePickerItem(endTime));
                endTime = endTime.Add(delta);
            }

            // With empty saved and default values this falls back to index 0, the end time 30
            // minutes after the start, unless an item's text is empty.
            picker.SelectedIndex = getInitialSelection(picker, "", "");
        }

        // returns a valid selection given a control, its items and a saved option to select
        private static int getInitialSelection(System.Windows.Forms.ComboBox picker, string savedOption, string defaultValue)
        {
            // Tries the saved text first, then the default text, then index 0, so a stale saved
            // value quietly yields the default choice.
            if (savedOption == null || savedOption.Length == 0)
            {
                savedOption = defaultValue;
            }

            int retVal = picker.FindStringExact(savedOption);
            
            // The second lookup is skipped when the saved value already was the default, avoiding
            // a repeated identical search.
            if (-1 == retVal && savedOption != defaultValue)
            {
                retVal = picker.FindStringExact(defaultValue);
            }
            // set default to zero if not found
            if (-1 == retVal)
            {
                retVal = 0;
            }

            return retVal;
        }

        private static int GetStringWidth(System.Windows.Forms.Control c, string s)
        {
            int rtnval = 0;

            // A Graphics object is created on the control so the text is measured with that
            // control's Font, and it is disposed straight after.
            System.Drawing.Graphics g = c.CreateGraphics();
            rtnval = (int)(g.MeasureString(s, c.Font).Width);
            g.Dispose();

            return rtnval;
        }

        // this function will populate the combobox with timezone names and their id's
        // the id's are in timezoneids collection
        private static void InitializeTimezonePicker(System.Windows.Forms.ComboBox picker)
        {
            // Each display name is added to the picker and its Id to timezoneIds in the same loop,
            // so picker indexes and list indexes line up for toTimeInSelectedTimezone and
            // timeZoneId.
            var timeZone = TimeZoneInfo.GetSystemTimeZones();
            int item = 0;
            int maxStringWidth = 0;
            int minWidth = 110; // needs to be at least this wide

            foreach (TimeZoneInfo t in timeZone)
            {
                picker.Items.Add(t.DisplayName);
                timezoneIds.Add(t.Id);
                item = GetStringWidth(picker, t.DisplayName);
                maxStringWidth = Math.Max(item, maxStringWidth);
            }

            // The picker is widened to the longest display name, but never narrower than 110
            // pixels.
            picker.Width = Math.Max(minWidth, maxStringWidth);
        }

        void populateSitesInfo(string[] allsites)
        {
            // When called from the sites thread it re-enters itself on the UI thread through
            // Invoke, which blocks until the UI has added the items.
            if (this.findRoomsSitePicker.InvokeRequired)
            {
                PopulateSitesInfoCB d = new PopulateSitesInfoCB(this.populateSitesInfo);
                this.findRoomsSitePicker.Invoke(d, new object[] { allsites });
            }
            else
            {
                // The picker already holds the "select site" entry at index 0, so the counter is
                // raised before the comparison: the first site maps to index 1, the second to 2,
                // and a saved site that is no longer listed leaves index 0 selected.
                int selectIndex = 0, myArrayIndex = 0;

                foreach (string i in allsites)
                {
                    this.findRoomsSitePicker.Items.Add(i);
                    myArrayIndex++;
                    if (i == savedSettings.site)
                        selectIndex = myArrayIndex;
                }
                // select default / last option
                this.findRoomsSitePicker.SelectedIndex = selectIndex;
            }
        }

        private delegate void changeMousePointerCB(string state);
        /// <summary>
        /// Handles "wait" and "default"; "default" restores the arrow cursor only while the
        /// placeholder entry, index 0, is selected.
        /// </summary>
        private void changeMousePointer(string state)
        {
            if (state.Equals("default"))
            {
                if (this.findRoomsSitePicker.SelectedIndex == 0)
                {
                    this.Cursor = System.Windows.Forms.Cursors.Default;
                }
            }
            else if (state.Equals("wait"))
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            }
        }

        private void SitesDataThreadFunction()
        {
            // Runs on its own thread started from RoomPickerForm_Load; the cursor calls use Invoke
            // and are skipped before the window handle exists.
            sitesDataMut.WaitOne();
            if (sitesDataRetrieved == false)
            {
                // change mouse pointer to show wait cursor
                if (this.IsHandleCreated)
                    this.Invoke(new changeMousePointerCB(this.changeMousePointer), new Object[]{"wait"});
            }
            sitesDataMut.ReleaseMutex();


            // sitesinfo is stored as name of sites seperated by #  .. even the final display name should have one
            string[] sitesInfo = UserAccount.storedSitesInfo.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);

            // An empty stored site string means there is nothing to query, so the dialog is closed
            // through the UI context instead of from this thread.
            if (sitesInfo.Length == 0)
            {
                // no sitesinfo retrieved.  no point wasting more resources on rest-calls by continuing
                // close dialog box
                this.uiContext.Post((unused) => { this.Close(); }, null);
                return;
            }

            // retrieve the last saved Site Name and set it
            savedSettings.site = UserAccount.savedSiteName;

            // sitesinfo is loaded sucessfully -point to site info
            populateSitesInfo(sitesInfo);

            // The flag is set under the same mutex that guarded the first check, so the wait and
            // default cursor steps are paired for this load.
            sitesDataMut.WaitOne();
            sitesDataRetrieved = true;
            if (this.IsHandleCreated)
                this.Invoke(new changeMousePointerCB(this.changeMousePointer), new Object[]{"default"});
            sitesDataMut.ReleaseMutex();

            // Posted so the repaint happens on the UI thread after the site list has been filled.
            this.uiContext.Post((unused) => { this.Refresh(); }, null);

        }

        object siteListViewMutexLock;

        public RoomPickerForm()
        {
            // Created before InitializeComponent and the picker setup below, because setting
            // SelectedIndex fires change handlers that call RefreshListOfAvailableRooms, which
            // locks this object.
            this.seqIdLock = new object();
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);
            // Read after InitializeComponent has created the controls, and before the start-time
            // selection below, whose refresh posts through this context.
            this.uiContext = SynchronizationContext.Current;

            // Passed by ref, so the helper may fill or replace the start-time picker.
            DominoAddin.OOOForm.initializeTimePicker(ref this.findRoomsStartTimePicker);
            // Selecting 09:00 fires findRoomsStartTimePicker_SelectedIndexChanged, which already
            // builds the end-time list and starts a refresh.
            this.findRoomsStartTimePicker.SelectedIndex = getInitialSelection(findRoomsStartTimePicker, "", OOOForm.timePickerItem(System.DateTime.Today.Add(OOOForm.nineHours)));

            // initialize the timezone picker with all available timezones in the machine
            InitializeTimezonePicker(findRoomsTimezonePicker);

            // Created without initial ownership; SitesDataThreadFunction takes and releases it
            // around its flag and cursor changes.
            sitesDataMut = new Mutex();

            // Placeholder at index 0; RefreshListOfAvailableRooms treats index 0 as "no site", and
            // populateSitesInfo numbers real sites from 1.
            this.findRoomsSitePicker.Items.Add(ThisAddIn.tr("SelectSite"));

            // respect saved preferences unless Outlook appointment item explicitly sets otherwise
            // set the default values as well in case results are empty
            GenerateEndTimeItems(OOOForm.getValue(this.findRoomsStartTimePicker).Subtract(System.DateTime.Today), this.findRoomMeetingLenghtPicker);

            // Checking the "by attendees" button fires its handler, which shows the attendee box
            // and may prefill it; the "any" path hides the box itself.
            if (savedSettings.typeOfRoomSizeFilter == RoomSizeFilterType.Any)
            {
                this.radioButtonRoomSizeAny.Checked = true;
                this.textBoxNumberOfAttendees.Visible = false;
            }
            else
            {
                this.radioButtonRoomSizeByNumAttendees.Checked = true;
            }

            // Taken inside seqIdLock in RefreshListOfAvailableRoomsImpl; that lock order must be
            // kept wherever both are needed.
            siteListViewMutexLock = new object();

        }

        private void RoomPickerForm_Load(object sender, EventArgs e)
        {
            // Without an open inspector the dialog keeps its defaults and no sites thread is
            // started.
            Microsoft.Office.Interop.Outlook.Inspector curInspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (curInspector == null)
                return;
            Microsoft.Office.Interop.Outlook.AppointmentItem item = null;

            if (curInspector.CurrentItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
            {
                item = curInspector.CurrentItem as Microsoft.Office.Interop.Outlook.AppointmentItem;
                // The appointment's start zone is used both to express its start and end times and
                // to select the zone picker entry by name.
                Microsoft.Office.Interop.Outlook.TimeZone sz = item.StartTimeZone;
                TimeZoneInfo tzOrganizer = TimeZoneInfo.FindSystemTimeZoneById(sz.ID);
                DateTime aptStart = TimeZoneInfo.ConvertTime(item.Start, tzOrganizer);
                DateTime aptEnd = TimeZoneInfo.ConvertTime(item.End, tzOrganizer);
                this.datePicker.Value = aptStart;

                OOOForm.setValue(this.findRoomsStartTimePicker, aptStart);

                // only if the meeting is within the day, we will pick options other than default
                if (aptStart.Date.Equals(aptEnd.Date))
                    OOOForm.setValue(this.findRoomMeetingLenghtPicker, aptEnd);

                // If the Outlook zone name matches no display name in the picker, index 0 is
                // selected.
                this.findRoomsTimezonePicker.SelectedIndex = getInitialSelection(findRoomsTimezonePicker, "", sz.Name);
            }

            // Sites are loaded on a separate thread so the dialog can appear while the stored site
            // list is processed.
            if (GlobalClass.skipRestCall() == false)
            {
                Thread sitesDataThread = new Thread(new ThreadStart(SitesDataThreadFunction));
                sitesDataThread.Start();
            }
        }

        private void findRoomsStartTimePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // this affects the endtime drop downinorder to have 2 periods queried
            GenerateEndTimeItems(OOOForm.getValue(this.findRoomsStartTimePicker).Subtract(System.DateTime.Today), this.findRoomMeetingLenghtPicker);
            // Every input handler passes 3500 ms, so a run of changes within that time ends in a
            // single REST call for the last one.
            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }

        private void dateTypeAny_CheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.RadioButton b = sender as System.Windows.Forms.RadioButton;
            if (b.Checked)
            {
                datePicker.Enabled = false;
                findRoomMeetingLenghtPicker.Enabled = false;
                findRoomsStartTimePicker.Enabled = false;
                findRoomsTimezonePicker.Enabled = false;
            }
            else
            {
                datePicker.Enabled = true;
                findRoomMeetingLenghtPicker.Enabled = true;
                findRoomsStartTimePicker.Enabled = true;
                findRoomsTimezonePicker.Enabled = true;
            }
        }

        private void RoomPickerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            RoomPickerForm f = sender as RoomPickerForm;

            // save the sitename
            savedSettings.site = f.findRoomsSitePicker.GetItemText(f.findRoomsSitePicker.SelectedItem);
            savedSettings.typeOfRoomSizeFilter = f.radioButtonRoomSizeAny.Checked == true ? RoomSizeFilterType.Any : RoomSizeFilterType.ByNumberOfAttendees;
            savedSettings.timezone = f.findRoomsTimezonePicker.GetItemText(f.findRoomsTimezonePicker.SelectedItem);
            // Also handed to UserAccount so SitesDataThreadFunction can reselect this site the
            // next time the dialog loads.
            UserAccount.savedSiteName = savedSettings.site;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void findRoomMeetingLenghtPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Computes the meeting length for the label from the end and start picker values.
            System.Windows.Forms.ComboBox p = sender as System.Windows.Forms.ComboBox;
            DateTime v = OOOForm.getValue(p);
            // The end list ends with 00:00 meaning midnight; moving it a day forward makes a 23:00
            // start and 00:00 end give 1 hour instead of a negative span.
            if ((v.Hour == 0) && (v.Minute == 0))  // 24:00
            {
                v = v.AddDays(1);
            }

            DateTime startTime = OOOForm.getValue(findRoomsStartTimePicker);

            System.TimeSpan span = v.Subtract(startTime);

            string hr = ThisAddIn.tr("hour_abbrev");
            string min = ThisAddIn.tr("min_abbrev");
            // A 09:00 start with a 10:30 end shows 1 and 30 with the translated hour and minute
            // abbreviations.
            this.labelMeetingLen.Text = String.Format("{0}" + hr + " {1}" + min, span.Hours, span.Minutes);

            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }

        private void radioButtonRoomSizeByNumAttendees_CheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.RadioButton radioButton = sender as System.Windows.Forms.RadioButton;
            // The attendee box is shown only while this button is checked.
            this.textBoxNumberOfAttendees.Visible = radioButton.Checked;

            if (radioButton.Checked)
            {
                Microsoft.Office.Interop.Outlook.Inspector curInspector = Globals.ThisAddIn.Application.ActiveInspector();

                Microsoft.Office.Interop.Outlook.AppointmentItem item = null;
                if (curInspector != null && curInspector.CurrentItem is Microsoft.Office.Interop.Outlook.AppointmentItem)
                {
                    item = curInspector.CurrentItem as Microsoft.Office.Interop.Outlook.AppointmentItem;
                    // Prefilling the count fires textBoxNumberOfAttendees_TextChanged, so two
                    // refreshes start; the sequence check lets only the later one reach the
                    // server.
                    this.textBoxNumberOfAttendees.Text = string.Format("{0}", item.Recipients.Count);
                }
            }

            
            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }

        // convert a DateTime chosen in the selected TimeZone into UTC
        private DateTime toTimeInSelectedTimezone(DateTime localTime)
        {
            // returns -1 if nothing is selected
            int currentSelectedIndex = this.findRoomsTimezonePicker.SelectedIndex;

            // When no zone is selected, localTime is taken as this machine's time.
            if(currentSelectedIndex < 0)
            {
                // The returned value is UTC in both branches, though the method's name speaks of
                // the selected zone.
                return localTime.ToUniversalTime();
            }

            // retrieve the timezone info for the given index
            TimeZoneInfo destinationTimezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timezoneIds[currentSelectedIndex]);

            // Wall-clock values from the pickers carry no zone, so ConvertTimeToUtc applies the
            // chosen zone's offset; 09:00 in a UTC+2 zone gives 07:00 UTC.
            TraceMsg.Verbose("local time " + localTime.ToString() + " dest timezone info " + destinationTimezoneInfo.DisplayName + " UTC time " + TimeZoneInfo.ConvertTimeToUtc(localTime, destinationTimezoneInfo).ToString());
            // localTime is a wall-clock time in the zone picked by the user; it is converted to UTC.
            return TimeZoneInfo.ConvertTimeToUtc(localTime, destinationTimezoneInfo);
        }

        // retrieve the selected timezone id
        internal String timeZoneId
        {
            get {
                // Indexes timezoneIds with the picker's selection, relying on the parallel order
                // set up by InitializeTimezonePicker.
                int currentSelectedIndex = this.findRoomsTimezonePicker.SelectedIndex;
                string currentTimezoneID = timezoneIds[currentSelectedIndex];
                return currentTimezoneID;
            }
        }

        internal System.DateTime getStartTime
        {
            get
            {
                System.DateTime t = OOOForm.getValue(findRoomsStartTimePicker);
                System.DateTime d = this.datePicker.Value;
                // Takes the date from datePicker and the time of day from the start picker; the
                // result has an unspecified Kind, which the UTC conversion expects.
                System.DateTime dt = new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second);
                return dt;
            }
        }

        // get the start time chosen in the selected TimeZone, in UTC
        internal System.DateTime getStartTimeinZone
        {
            get
            {
                return (toTimeInSelectedTimezone(getStartTime));
            }
        }

        internal System.DateTime getEndTime
        {
            get
            {
                System.DateTime t = OOOForm.getValue(findRoomMeetingLenghtPicker);
                System.DateTime d = this.datePicker.Value;
                System.DateTime dt = new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second);
                // An end of 00:00 means midnight at the end of the chosen day, so date D with end
                // 00:00 becomes D+1 at 00:00.
                if ((dt.Hour == 0) && (dt.Minute == 0))  // 24:00
                {
                    dt = dt.AddDays(1);
                }
                return dt;
            }
        }

        internal System.DateTime getEndTimeinZone
        {
            get
            {
                return (toTimeInSelectedTimezone(getEndTime));
            }
        }

        private void clearRoomListView()
        {
            this.listView1.Items.Clear();
            // Switches to a details view with one headerless column so each room or status message
            // fills a whole row.
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.Columns.Clear();
            this.listView1.Columns.Add("Rooms");
            this.listView1.Columns[0].Width = this.listView1.Width - 20;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        }

        private void RefreshListOfAvailableRoomsImpl(long seqIdBefore)
        {
            lock (this.seqIdLock)
            {
                // Skips the update when a newer request has been issued since this one was posted,
                // so results never overwrite those of a later query.
                if (this.requestSeqId > seqIdBefore)
                    return;

                // Nested inside seqIdLock so availableRooms cannot be swapped by a worker while
                // the rows are built.
                lock (siteListViewMutexLock)
                {
                    this.clearRoomListView();
                    // Null results, from a failed call or no selected site, and an empty room list
                    // all show the same disabled "no room" row.
                    if (this.availableRooms == null || this.availableRooms.rooms == null || this.availableRooms.rooms.Count == 0)
                    {
                        this.listView1.Enabled = false;
                        this.listView1.Items.Add(ThisAddIn.tr("NoRoomAvailable"));
                    }
                    else
                    {
                        this.listView1.Enabled = true;
                        foreach (FreeroomResponse.room i in this.availableRooms.rooms)
                        {
                            // Rows are added in the order of availableRooms.rooms, which
                            // GetSelectedRooms relies on when it maps row indexes back to rooms.
                            this.listView1.Items.Add(new ListViewItem(string.Format("{0} ({1})", i.distinguishedName, i.capacity)));
                        }
                    }
                }
            }
        }

        private void RefreshListOfAvailableRooms(int timeToWait=3500)
        {
            // Shows a disabled "searching" row at once; the real list replaces it when the task
            // posts RefreshListOfAvailableRoomsImpl.
            this.clearRoomListView();
            this.listView1.RightToLeftLayout = GlobalClass.isRTLLocale;
            this.listView1.Enabled = false;
            this.listView1.Items.Add(new ListViewItem(ThisAddIn.tr("Searching")));

            // Stays -1 when the "any size" filter is on or the text is not a number; findRoom then
            // sends capacity 1.
            int capacity = -1;
            string siteName = null;

            if (this.radioButtonRoomSizeByNumAttendees.Checked)
            {
                try
                {
                    capacity = Convert.ToInt32(this.textBoxNumberOfAttendees.Text);
                }
                catch (Exception ex)
                {
                    TraceMsg.Error(ex);
                    // empty or not valid integer value
                    // treat as if no restriction on room size
                }
            }

            // Index 0 is the placeholder, so siteName stays null and the task skips both the wait
            // and the REST call.
            if (this.findRoomsSitePicker.SelectedIndex > 0)  // 0 means unselected
            {
                siteName = this.findRoomsSitePicker.GetItemText(this.findRoomsSitePicker.SelectedItem);
            }

            // All control values are read here on the UI thread, before the task starts, so the
            // worker touches only these copies.
            System.DateTime pstartTime = getStartTimeinZone;
            System.DateTime pendTime = getEndTimeinZone;

            long seqIdBefore;

            // Taking the new number under the lock gives each request a distinct id; e.g. typing
            // "1" then "2" makes requests 5 and 6, and request 5 gives up after its wait.
            lock (this.seqIdLock)
            {
                this.requestSeqId++; 
                seqIdBefore = this.requestSeqId;
            }

            // Runs the wait and the REST query on a pool thread; all control changes go back
            // through uiContext.Post.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // set the mouse pointer to hour glass
                this.uiContext.Post((unused) => { this.Cursor = System.Windows.Forms.Cursors.WaitCursor; }, null);
                
                if (siteName != null)
                {
                    // This delay is the debounce window; without a site there is nothing to wait
                    // for.
                    System.Threading.Thread.Sleep(timeToWait);
                }

                // Checked after the wait so a superseded request makes no server call, and so no
                // call is made once the window handle is gone.
                lock(this.seqIdLock)
                { 
                    // check if this rest call can be skipped b/c a new reqeust got issued while this thread was asleep
                    if (this.requestSeqId > seqIdBefore || this.IsHandleCreated == false)
                    {
                        return;
                    }
                }

                // With no site the result is null, which the list shows as "no room available".
                FreeroomResponse rooms;
                if (siteName != null)
                {
                    rooms = RoomPickerForm.findRoom(capacity, siteName, pstartTime, pendTime);
                }
                else 
                {
                    rooms = null;
                }

                // Checked again because a newer request may have been issued while the REST call
                // was running.
                lock(this.seqIdLock)
                {
                    // check if this got cancelled while rest call was in progress
                    if (this.requestSeqId > seqIdBefore || this.IsHandleCreated == false)
                    {
                        return;
                    }
                    // Stored under the lock so a stale task that lost the race cannot replace the
                    // newer result.
                    this.availableRooms = rooms;
                }

                // change mouse pointer back to default 
                this.uiContext.Post((unused) => { this.Cursor = System.Windows.Forms.Cursors.Default; }, null);

                // update the UI 
                this.uiContext.Post((unused) => { RefreshListOfAvailableRoomsImpl(seqIdBefore); }, null);

            }); // Task.Factory.StartNew
        }

        private void radioButtonRoomSizeAny_CheckedChanged(object sender, EventArgs e)
        {
            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }

        private void datePicker_ValueChanged(object sender, EventArgs e)
        {
            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }

        private void findRoomsSitePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }

        private void textBoxNumberOfAttendees_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits and backspace pass; any other character is marked handled so it is not typed.
            base.OnKeyPress(e);

            if (this.textBoxNumberOfAttendees.ReadOnly == true)
                return;

            // accept if its a numeric character or backspace
            if (e.KeyChar == 0x08 || System.Char.IsDigit(e.KeyChar))
            {
                // Char.IsDigit also accepts digits of other scripts, which Convert.ToInt32 may
                // reject; RefreshListOfAvailableRooms then treats the text as no size limit.
                return;
            }

            // we're here means its some other character - apply filter
            e.Handled = true;
        }

        private void textBoxNumberOfAttendees_TextChanged(object sender, EventArgs e)
        {
            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }

        internal List<FreeroomResponse.room> GetSelectedRooms()
        {
            List<FreeroomResponse.room> rtnval = new List<FreeroomResponse.room>();
            
            // no rooms were selected
            if (listView1.SelectedIndices.Count <= 0)
            {
                return rtnval;
            }

            // Rows are matched to rooms by position, so this depends on the list having been
            // filled from the current availableRooms.
            ListView.SelectedIndexCollection selectedIndices = listView1.SelectedIndices;
            foreach (var i in selectedIndices)
            {
                // Each selected index is converted to int and used to index the room list
                // directly.
                rtnval.Add(availableRooms.rooms[System.Convert.ToInt32(i)]);
            }
            return rtnval;
        }

        private void findRoomsTimezonePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new zone changes the UTC times sent to the server, so the room list is queried
            // again.
            int timeToWait = 3500;
            RefreshListOfAvailableRooms(timeToWait);
        }
    }
}
