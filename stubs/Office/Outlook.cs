// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook), so the add-in builds
// and runs here without Outlook. Only the types and members that the add-in and the Outlook
// stand-in (stubs/OutlookHost) use, under the real names. Items keep their state in memory;
// setting an item property raises PropertyChange when the value changes. Members marked
// "stand-in" are what the host program uses to play Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Application ties the session, the Inspectors collection and the time zones together, and
    /// items built on an Application reach the session, and so the address book, through it. The
    /// host plays Outlook by calling RaiseItemSend, Inspectors.RaiseNewInspector,
    /// Inspector.RaiseClose and the Activate methods. The Application tracks these calls so that
    /// ActiveInspector and ActiveExplorer can answer, and closing the active inspector hands focus
    /// back to the explorer that was last activated. A new appointment takes both of its zones from
    /// TimeZones.CurrentTimeZone.
    /// </summary>
    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
    public enum OlDisplayType { olUser = 0, olDistList = 1, olForum = 2, olAgent = 3, olOrganization = 4, olPrivateDistList = 5, olRemoteUser = 6 }
    public enum OlFormatText { olFormatTextText = 1 }
    public enum OlMeetingRecipientType { olOrganizer = 0, olRequired = 1, olOptional = 2, olResource = 3 }
    public enum OlMeetingStatus { olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5, olMeetingReceivedAndCanceled = 7 }
    public enum OlRecipientSelectors { olShowNone = 0, olShowTo = 1, olShowToCc = 2, olShowToCcBcc = 3 }
    public enum OlRecurrenceState { olApptNotRecurring = 0, olApptMaster = 1, olApptOccurrence = 2, olApptException = 3 }
    public enum OlUserPropertyType { olText = 1 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Application
    {
        private object activeWindow;
        private Explorer explorer;

        public Application(NameSpace session, string version)
        {
            Session = session;
            Version = version;
            Inspectors = new Inspectors();
            TimeZones = new TimeZones();
        }

        public NameSpace Session { get; private set; }
        public string Version { get; private set; }
        public Inspectors Inspectors { get; private set; }
        public TimeZones TimeZones { get; private set; }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public object ActiveWindow()
        {
            return activeWindow;
        }

        public Inspector ActiveInspector()
        {
            return activeWindow as Inspector;
        }

        public Explorer ActiveExplorer()
        {
            return explorer;
        }

        internal void Activate(object window)
        {
            activeWindow = window;
            if (window is Explorer)
            {
                explorer = (Explorer)window;
            }
        }

        internal void Closed(Inspector inspector)
        {
            if (activeWindow == inspector)
            {
                activeWindow = explorer;
            }
        }

        // stand-in: the host sends an item; returns whether a handler cancelled the send
        public bool RaiseItemSend(object item)
        {
            bool cancel = false;
            if (ItemSend != null)
            {
                ItemSend(item, ref cancel);
            }
            return cancel;
        }
    }

    public class NameSpace
    {
        public NameSpace(string profileName, Recipient currentUser, Store defaultStore)
        {
            CurrentProfileName = profileName;
            CurrentUser = currentUser;
            DefaultStore = defaultStore;
            Accounts = new Accounts();
            AddressBook = new List<AddressEntry>();
        }

        public string CurrentProfileName { get; private set; }
        public Recipient CurrentUser { get; private set; }
        public Accounts Accounts { get; private set; }
        public Store DefaultStore { get; private set; }

        // stand-in: the entries Recipient.Resolve looks names up in
        public List<AddressEntry> AddressBook { get; private set; }

        public SelectNamesDialog GetSelectNamesDialog()
        {
            return new SelectNamesDialog(this);
        }
    }

    public class Account
    {
        public Account(Recipient currentUser)
        {
            CurrentUser = currentUser;
        }

        public Recipient CurrentUser { get; private set; }

        public string SmtpAddress
        {
            get { return CurrentUser.Address; }
        }
    }

    public class Accounts : IEnumerable
    {
        private List<Account> list = new List<Account>();

        public int Count
        {
            get { return list.Count; }
        }

        public Account this[int index]
        {
            get { return list[index - 1]; }
        }

        // stand-in: the host configures the profile's accounts
        public void Add(Account account)
        {
            list.Add(account);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class AddressEntry
    {
        public AddressEntry(string name, string address, OlDisplayType displayType)
        {
            Name = name;
            Address = address;
            DisplayType = displayType;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public OlDisplayType DisplayType { get; private set; }
    }

    public class Recipient
    {
        private NameSpace session;

        public Recipient(NameSpace session, string name, string address = null)
        {
            this.session = session;
            Name = name;
            Address = address;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public bool Resolved { get; private set; }
        public int Type { get; set; }
        public AddressEntry AddressEntry { get; private set; }

        public bool Resolve()
        {
            if (session != null)
            {
                foreach (AddressEntry entry in session.AddressBook)
                {
                    if (string.Equals(entry.Name, Name, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(entry.Address, Name, StringComparison.OrdinalIgnoreCase))
                    {
                        Name = entry.Name;
                        Address = entry.Address;
                        AddressEntry = entry;
                        Resolved = true;
                    }
                }
            }
            return Resolved;
        }
    }

    public class Recipients : IEnumerable
    {
        private NameSpace session;
        private List<Recipient> list = new List<Recipient>();

        internal Recipients(NameSpace session)
        {
            this.session = session;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public Recipient this[int index]
        {
            get { return list[index - 1]; }
        }

        public Recipient Add(string Name)
        {
            Recipient recipient = new Recipient(session, Name);
            list.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class SelectNamesDialog
    {
        private NameSpace session;

        internal SelectNamesDialog(NameSpace session)
        {
            this.session = session;
            Recipients = new Recipients(session);
        }

        public string Caption { get; set; }
        public OlRecipientSelectors NumberOfRecipientSelectors { get; set; }
        public string ToLabel { get; set; }
        public bool ForceResolution { get; set; }
        public bool AllowMultipleSelection { get; set; }
        public Recipients Recipients { get; private set; }

        // Names are typed into one box, separated by ';'.
        public bool Display()
        {
            // This stub ignores ForceResolution, AllowMultipleSelection and
            // NumberOfRecipientSelectors, and it adds the typed names unresolved. Outlook's Select
            // Names dialog honours these settings.
            using (Form form = new Form())
            {
                Label label = new Label() { Text = ToLabel == null ? "" : ToLabel.Replace("&", ""), Location = new System.Drawing.Point(12, 15), AutoSize = true };
                TextBox names = new TextBox() { Name = "names", Location = new System.Drawing.Point(12, 40), Width = 360 };
                Button ok = new Button() { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(216, 75) };
                Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(297, 75) };
                form.Text = Caption;
                form.ClientSize = new System.Drawing.Size(384, 110);
                form.Controls.AddRange(new Control[] { label, names, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.StartPosition = FormStartPosition.CenterScreen;
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                foreach (string name in names.Text.Split(';'))
                {
                    if (name.Trim().Length > 0)
                    {
                        Recipients.Add(name.Trim());
                    }
                }
                return true;
            }
        }
    }

    public class Store
    {
        private MAPIFolder root;

        public Store(string displayName)
        {
            DisplayName = displayName;
            root = new Folder(this, displayName);
        }

        public string DisplayName { get; private set; }

        public MAPIFolder GetRootFolder()
        {
            return root;
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(Store store, string name)
        {
            Store = store;
            Name = name;
            Folders = new Folders(this);
            Items = new Items();
        }

        public string Name { get; private set; }
        public Store Store { get; private set; }
        public Folders Folders { get; private set; }
        public Items Items { get; private set; }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Store store, string name) : base(store, name)
        {
        }
    }

    public class Folders : IEnumerable
    {
        private MAPIFolder parent;
        private List<MAPIFolder> list = new List<MAPIFolder>();

        internal Folders(MAPIFolder parent)
        {
            this.parent = parent;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public MAPIFolder this[object index]
        {
            // Only a folder name works here, because an integer index fails the string cast with
            // InvalidCastException. Outlook's Folders also accepts a one-based index.
            get { return list.Find(f => f.Name == (string)index); }
        }

        public MAPIFolder Add(string Name)
        {
            Folder folder = new Folder(parent.Store, Name);
            list.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Items : IEnumerable
    {
        internal List<object> list = new List<object>();

        public int Count
        {
            get { return list.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Explorer
    {
        private Application application;

        public Explorer(Application application)
        {
            this.application = application;
            Selection = new Selection();
        }

        public NameSpace Session
        {
            get { return application.Session; }
        }

        public Selection Selection { get; set; }

        public void Activate()
        {
            application.Activate(this);
        }
    }

    public class Selection : IEnumerable
    {
        private List<object> list;

        public Selection(params object[] items)
        {
            list = new List<object>(items);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public object this[object index]
        {
            get { return list[(int)index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        private Application application;
        private InspectorEvents_10_CloseEventHandler close;

        public Inspector(Application application, object item)
        {
            this.application = application;
            CurrentItem = item;
        }

        public object CurrentItem { get; private set; }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }

        public void Activate()
        {
            application.Activate(this);
        }

        // stand-in: the user closes the window
        public void RaiseClose()
        {
            if (close != null)
            {
                close();
            }
            application.Closed(this);
        }
    }

    public class Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        // stand-in: the host opens a window
        public void RaiseNewInspector(Inspector inspector)
        {
            if (NewInspector != null)
            {
                NewInspector(inspector);
            }
        }
    }

    public class TimeZone
    {
        internal TimeZone(TimeZoneInfo info)
        {
            Info = info;
        }

        internal TimeZoneInfo Info { get; private set; }

        public string ID
        {
            get { return Info.Id; }
        }

        public string Name
        {
            get { return Info.DisplayName; }
        }
    }

    public class TimeZones
    {
        public TimeZone this[object Index]
        {
            // Only a zone ID string works here, and it is looked up among the system zones; an
            // integer index fails the cast. In Outlook the index may also be a one-based number.
            get { return new TimeZone(TimeZoneInfo.FindSystemTimeZoneById((string)Index)); }
        }

        // Outlook's current zone is always one of its own zones: the listed zone that is this
        // machine's zone or, where the list lacks it, a listed zone with the same offsets all year.
        public TimeZone CurrentTimeZone
        {
            get
            {
                DateTime year = new DateTime(DateTime.UtcNow.Year, 1, 1, 12, 0, 0, DateTimeKind.Utc);
                TimeZoneInfo local = TimeZoneInfo.Local;
                IList<TimeZoneInfo> zones = TimeZoneInfo.GetSystemTimeZones();
                return new TimeZone(zones.FirstOrDefault(z => z.Id == local.Id) ??
                    zones.FirstOrDefault(z => Enumerable.Range(0, 366).All(d => z.GetUtcOffset(year.AddDays(d)) == local.GetUtcOffset(year.AddDays(d)))) ?? local);
            }
        }
    }

    public class PropertyAccessor
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public object GetProperty(string SchemaName)
        {
            object value;
            // A schema name that was never set gives null in this stub. Outlook's GetProperty
            // raises an error for a property the item does not have.
            properties.TryGetValue(SchemaName, out value);
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            properties[SchemaName] = Value;
        }

        public void DeleteProperty(string SchemaName)
        {
            properties.Remove(SchemaName);
        }
    }

    public class UserProperty
    {
        internal UserProperty(string name)
        {
            Name = name;
            Value = "";
        }

        public string Name { get; private set; }
        public object Value { get; set; }
    }

    public class UserProperties
    {
        private Dictionary<string, UserProperty> properties = new Dictionary<string, UserProperty>();

        public UserProperty this[object Index]
        {
            get
            {
                UserProperty property;
                properties.TryGetValue((string)Index, out property);
                return property;
            }
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            UserProperty property = new UserProperty(Name);
            properties[Name] = property;
            return property;
        }
    }

    public class Attachment
    {
        internal Attachment(string path, OlAttachmentType type)
        {
            FileName = Path.GetFileName(path);
            DisplayName = FileName;
            Type = type;
            Content = File.ReadAllBytes(path);
            PropertyAccessor = new PropertyAccessor();
        }

        public string FileName { get; private set; }
        public string DisplayName { get; set; }
        public OlAttachmentType Type { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        // stand-in: the bytes of the attached file
        public byte[] Content { get; private set; }
    }

    public class Attachments : IEnumerable
    {
        private List<Attachment> list = new List<Attachment>();

        public int Count
        {
            get { return list.Count; }
        }

        public Attachment this[object Index]
        {
            get { return list[(int)Index - 1]; }
        }

        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // Source must be a file path string here, whereas Outlook also accepts an Outlook item
            // to attach. Position and DisplayName are ignored, and the file's bytes are read at
            // once, so a missing file throws at this call.
            Attachment attachment = new Attachment((string)Source, Type is OlAttachmentType ? (OlAttachmentType)Type : OlAttachmentType.olByValue);
            list.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class FormRegion
    {
        public FormRegion(Inspector inspector)
        {
            Inspector = inspector;
        }

        public Inspector Inspector { get; private set; }

        public object Item
        {
            get { return Inspector.CurrentItem; }
        }

        /// <summary>
        /// This is empty in the stub, unlike Outlook, where Reflow lays out the form region's
        /// controls again.
        /// </summary>
        public void Reflow()
        {
        }
    }

    // stand-in: what the item kinds share
    public abstract class ItemBase
    {
        private Inspector inspector;
        private string subject;
        private string body;
        private Account sendUsingAccount;

        protected ItemBase(Application application)
        {
            Application = application;
            UserProperties = new UserProperties();
            PropertyAccessor = new PropertyAccessor();
        }

        public Application Application { get; private set; }
        public object Parent { get; private set; }
        public string EntryID { get; set; }
        public UserProperties UserProperties { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }

        public string Subject
        {
            get { return subject; }
            set { Set(ref subject, value, "Subject"); }
        }

        public string Body
        {
            get { return body; }
            set { Set(ref body, value, "Body"); }
        }

        public Account SendUsingAccount
        {
            get { return sendUsingAccount; }
            set { Set(ref sendUsingAccount, value, "SendUsingAccount"); }
        }

        public Inspector GetInspector
        {
            get
            {
                if (inspector == null)
                {
                    inspector = new Inspector(Application, this);
                }
                return inspector;
            }
        }

        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

        public object Move(MAPIFolder DestFldr)
        {
            // Unlike Outlook, the item is not taken out of a folder it was already in, so moving
            // it twice leaves it listed in both folders.
            DestFldr.Items.list.Add(this);
            Parent = DestFldr;
            EntryID = Guid.NewGuid().ToString("N");
            return this;
        }

        protected void Set<T>(ref T field, T value, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChange(name);
            }
        }

        protected void RaisePropertyChange(string name)
        {
            if (PropertyChange != null)
            {
                PropertyChange(name);
            }
        }
    }

    public class MailItem : ItemBase
    {
        private string htmlBody;

        public MailItem(Application application) : base(application)
        {
            Attachments = new Attachments();
        }

        public string SenderName { get; set; }
        public bool Sent { get; set; }
        public Attachments Attachments { get; private set; }

        // Setting the HTML body also sets the plain body to its text, as Outlook does.
        public string HTMLBody
        {
            get { return htmlBody; }
            set
            {
                Set(ref htmlBody, value, "HTMLBody");
                // Tags are only stripped here, so entities such as &amp; stay as written. Outlook
                // converts the HTML to text.
                Body = Regex.Replace(value ?? "", "<[^>]*>", "");
            }
        }
    }

    public class MeetingItem : ItemBase
    {
        public MeetingItem(Application application) : base(application)
        {
        }
    }

    public class AppointmentItem : ItemBase
    {
        private DateTime startInStartTimeZone;
        private DateTime endInEndTimeZone;
        private TimeZone startTimeZone;
        private TimeZone endTimeZone;
        private string location;
        private string resources;
        private OlMeetingStatus meetingStatus;
        private bool allDayEvent;

        public AppointmentItem(Application application) : base(application)
        {
            startTimeZone = endTimeZone = application.TimeZones.CurrentTimeZone;
            Recipients = new Recipients(application.Session);
        }

        public Recipients Recipients { get; private set; }
        public OlRecurrenceState RecurrenceState { get; set; }

        // Start and End are local times; the ...InTimeZone values are the same moments as wall
        // clock times in the item's zones. Changing a zone keeps the wall clock time.
        public DateTime Start
        {
            get { return Convert(startInStartTimeZone, startTimeZone.Info, TimeZoneInfo.Local); }
            set { StartInStartTimeZone = Convert(value, TimeZoneInfo.Local, startTimeZone.Info); }
        }

        public DateTime End
        {
            get { return Convert(endInEndTimeZone, endTimeZone.Info, TimeZoneInfo.Local); }
            set { EndInEndTimeZone = Convert(value, TimeZoneInfo.Local, endTimeZone.Info); }
        }

        public DateTime StartInStartTimeZone
        {
            get { return startInStartTimeZone; }
            set { Set(ref startInStartTimeZone, DateTime.SpecifyKind(value, DateTimeKind.Unspecified), "Start"); }
        }

        public DateTime EndInEndTimeZone
        {
            get { return endInEndTimeZone; }
            set { Set(ref endInEndTimeZone, DateTime.SpecifyKind(value, DateTimeKind.Unspecified), "End"); }
        }

        public TimeZone StartTimeZone
        {
            get { return startTimeZone; }
            set { Set(ref startTimeZone, value, "StartTimeZone"); }
        }

        public TimeZone EndTimeZone
        {
            get { return endTimeZone; }
            set { Set(ref endTimeZone, value, "EndTimeZone"); }
        }

        public string Location
        {
            get { return location; }
            set { Set(ref location, value, "Location"); }
        }

        public string Resources
        {
            get { return resources; }
            set { Set(ref resources, value, "Resources"); }
        }

        public OlMeetingStatus MeetingStatus
        {
            get { return meetingStatus; }
            set { Set(ref meetingStatus, value, "MeetingStatus"); }
        }

        public bool AllDayEvent
        {
            get { return allDayEvent; }
            set { Set(ref allDayEvent, value, "AllDayEvent"); }
        }

        private static DateTime Convert(DateTime time, TimeZoneInfo from, TimeZoneInfo to)
        {
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), from, to);
        }
    }
}
