// Stand-in for Outlook: the host program that loads the add-in. It writes the profile's registry
// values that Outlook and the add-in's installer would have written, creates the stand-in
// Application and Session, starts the add-in, and plays the user's windows and ribbon clicks.
// It plays Outlook and no more.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DominoAddin;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHost
{
    public class Host : IServiceProvider
    {
        public const string OUTLOOK_KEY = @"HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Outlook\";
        public const string TRANSPORT_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        private const string INTERNET_HEADER = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

        private TextWriter output;
        private Explorer explorer;
        private MailSecurityFormRegion.MailSecurityFormRegionFactory formRegionFactory;
        private Dictionary<Inspector, Form> windows = new Dictionary<Inspector, Form>();
        private Dictionary<string, bool> pressed = new Dictionary<string, bool>();

        /// <summary>
        /// Reads the profile file: "profile: NAME", then "account: DISPLAY NAME; ADDRESS; USER;
        /// DEVICE ID" (own account first), "delegate: ..." for another person's account and
        /// "contact: NAME; ADDRESS" or "group: NAME; ADDRESS" for the address book.
        /// </summary>
        public Host(string profileFile, string server, TextWriter output)
        {
            this.output = output;
            Invalidated = new List<string>();
            NameSpace session = null;
            int accountNumber = 0;
            foreach (string line in File.ReadAllLines(profileFile))
            {
                int colon = line.IndexOf(':');
                if (line.StartsWith("#") || colon == -1)
                {
                    continue;
                }
                string kind = line.Substring(0, colon).Trim();
                string[] f = line.Substring(colon + 1).Split(';').Select(s => s.Trim()).ToArray();
                if (kind == "profile")
                {
                    ProfileName = f[0];
                }
                else if (kind == "account" || kind == "delegate")
                {
                    string url = server;
                    if (kind == "delegate")
                    {
                        url += "/traveler/delegate/" + Convert.ToBase64String(Encoding.UTF8.GetBytes(f[1]));
                    }
                    string key = OUTLOOK_KEY + @"Profiles\" + ProfileName + @"\9375CFF0413111d3B88A00104B2A6676\" + string.Format("{0:D8}", ++accountNumber);
                    Registry.SetValue(key, "Display Name", f[0]);
                    Registry.SetValue(key, "EMail", f[1]);
                    Registry.SetValue(key, "EAS Server URL", url);
                    Registry.SetValue(key, "EAS User", f[2]);
                    Registry.SetValue(key, "EAS DeviceId", f[3]);
                    if (session == null)
                    {
                        session = new NameSpace(ProfileName, new Recipient(null, f[0], f[1]), new Store(f[1]));
                    }
                    session.Accounts.Add(new Account(new Recipient(null, f[0], f[1])));
                }
                else
                {
                    session.AddressBook.Add(new AddressEntry(f[0], f[1], kind == "group" ? OlDisplayType.olPrivateDistList : OlDisplayType.olUser));
                }
            }
            Registry.SetValue(OUTLOOK_KEY + @"Addins\DominoAddin\ConfigSettings", "HTTP_PROTOCOL", "http://");
            // Outlook's data folder, named as the add-in names it
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Outlook\"));

            Folders folders = session.DefaultStore.GetRootFolder().Folders;
            foreach (string name in new string[] { "Inbox", "Drafts", "Sent Items", "Deleted Items" })
            {
                folders.Add(name);
            }
            Application = new Application(session, "16.0.0.0");
        }

        public string ProfileName { get; private set; }
        public Application Application { get; private set; }
        public ThisAddIn AddIn { get; private set; }
        public IRibbonExtensibility Ribbon { get; private set; }
        public List<string> Invalidated { get; private set; }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Application) ? Application : null;
        }

        public void Start()
        {
            explorer = new Explorer(Application);
            explorer.Activate();
            AddIn = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), this);
            AddIn.OnStartup();
            Ribbon = AddIn.RequestRibbonExtensibility();
            formRegionFactory = new MailSecurityFormRegion.MailSecurityFormRegionFactory();
            XElement ui = CustomUI(explorer);
            if (ui != null)
            {
                Call((string)ui.Attribute("onLoad"), new RibbonUI(this));
            }
        }

        /// <summary>
        /// Runs one typed command; false when the user quits.
        /// </summary>
        public bool Run(string line)
        {
            string[] words = line.Trim().Split(new char[] { ' ' }, 3);
            string arg = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
            switch (words[0])
            {
                case "": break;
                case "explorer": explorer.Activate(); break;
                case "read": Read(arg); break;
                case "compose": Compose(); break;
                case "appointment": Appointment(DateTime.Parse(words[1]), int.Parse(words[2])); break;
                case "from": From(arg); break;
                case "set": Set(words[1], words.Length > 2 ? words[2] : ""); break;
                case "show": output.Write(Show()); break;
                case "ribbon": output.Write(DescribeRibbon()); break;
                case "click": Click(arg); break;
                case "backstage": Backstage(); break;
                case "send": output.WriteLine(Send() ? "send cancelled" : "sent"); break;
                case "close": Close(); break;
                case "quit": Quit(); return false;
                default: output.WriteLine("commands: explorer, read FILE.eml, compose, appointment START MINUTES, from ADDRESS, set PROPERTY VALUE, show, ribbon, click ID, backstage, send, close, quit"); break;
            }
            return true;
        }

        public object ActiveItem
        {
            get { return Application.ActiveInspector() == null ? null : Application.ActiveInspector().CurrentItem; }
        }

        public MailItem Read(string emlFile)
        {
            if (!File.Exists(emlFile))
            {
                emlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, emlFile);
            }
            string text = Regex.Replace(File.ReadAllText(emlFile), "\r?\n", "\r\n");
            int end = text.IndexOf("\r\n\r\n");
            string headers = text.Substring(0, end + 2);
            MailItem mail = new MailItem(Application);
            // Subject and sender are taken as written and Header reads only the first line of a
            // header, so encoded words and folded headers stay as they are, unlike Outlook, which
            // decodes and unfolds them.
            mail.Subject = Header(headers, "Subject");
            mail.SenderName = Header(headers, "From").Split('<')[0].Trim().Trim('"');
            mail.Sent = true;
            mail.PropertyAccessor.SetProperty(TRANSPORT_HEADERS, headers);
            // The body is the raw text after the first blank line, so MIME parts and transfer
            // encodings stay undecoded here, whereas Outlook decodes the message and shows only
            // its text part.
            mail.Body = text.Substring(end + 4);
            mail.Move(Application.Session.DefaultStore.GetRootFolder().Folders["Inbox"]);
            Open(mail);
            return mail;
        }

        public MailItem Compose()
        {
            MailItem mail = new MailItem(Application);
            mail.SendUsingAccount = Application.Session.Accounts[1];
            Open(mail);
            return mail;
        }

        public AppointmentItem Appointment(DateTime start, int minutes)
        {
            AppointmentItem appointment = new AppointmentItem(Application);
            appointment.Start = start;
            appointment.End = start.AddMinutes(minutes);
            appointment.MeetingStatus = OlMeetingStatus.olMeeting;
            appointment.SendUsingAccount = Application.Session.Accounts[1];
            Open(appointment);
            return appointment;
        }

        // Outlook raises NewInspector before it shows the window, and the form region with it.
        private void Open(ItemBase item)
        {
            Inspector inspector = item.GetInspector;
            Application.Inspectors.RaiseNewInspector(inspector);
            inspector.Activate();
            MailItem mail = item as MailItem;
            // Only mail items get the region, always docked at the top of a new window, whatever
            // the manifest's FormRegionType or ShowReadingPane says, unlike Outlook, which places
            // the region by those settings and can also show it in the reading pane.
            if (mail != null && (mail.EntryID == null ? formRegionFactory.Manifest.ShowInspectorCompose : formRegionFactory.Manifest.ShowInspectorRead))
            {
                Form window = new Form() { Text = mail.Subject, Size = new Size(600, 400) };
                window.Controls.Add(new TextBox() { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = mail.Body });
                MailSecurityFormRegion region = formRegionFactory.CreateFormRegion(new FormRegion(inspector));
                window.Controls.Add(region);
                region.Dock = DockStyle.Top;
                window.Show();
                region.RaiseFormRegionShowing();
                windows[inspector] = window;
            }
        }

        public void From(string address)
        {
            foreach (Account account in Application.Session.Accounts)
            {
                if (account.SmtpAddress == address)
                {
                    ((ItemBase)ActiveItem).SendUsingAccount = account;
                }
            }
        }

        public void Set(string property, string value)
        {
            PropertyInfo info = ActiveItem.GetType().GetProperty(property);
            object converted = info.PropertyType.IsEnum ? Enum.Parse(info.PropertyType, value) :
                Convert.ChangeType(value, info.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
            info.SetValue(ActiveItem, converted);
        }

        public string Show()
        {
            StringBuilder sb = new StringBuilder();
            ItemBase item = (ItemBase)ActiveItem;
            if (item == null)
            {
                return "explorer\n";
            }
            sb.AppendFormat("{0}: {1}\n", item.GetType().Name, item.Subject);
            sb.AppendFormat("  send using: {0}\n", item.SendUsingAccount == null ? "" : item.SendUsingAccount.SmtpAddress);
            sb.AppendFormat("  body: {0}\n", item.Body);
            foreach (string name in new string[] { "X-IBM-ENCRYPT", "X-IBM-SIGN", "X-IBM-NOTESIDPW" })
            {
                if (item.PropertyAccessor.GetProperty(INTERNET_HEADER + name) != null)
                {
                    sb.AppendFormat("  header {0}: {1}\n", name, item.PropertyAccessor.GetProperty(INTERNET_HEADER + name));
                }
            }
            if (item.UserProperties["DominoSecurityFlags"] != null)
            {
                sb.AppendFormat("  security flags: {0}\n", item.UserProperties["DominoSecurityFlags"].Value);
            }
            MailItem mail = item as MailItem;
            if (mail != null)
            {
                sb.AppendFormat("  sender: {0}\n  html body: {1}\n", mail.SenderName, mail.HTMLBody);
                foreach (Attachment a in mail.Attachments)
                {
                    sb.AppendFormat("  attachment: {0} ({1} bytes, {2}) {3}\n", a.FileName, a.Content.Length, a.Type,
                        a.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E"));
                }
            }
            AppointmentItem appointment = item as AppointmentItem;
            if (appointment != null)
            {
                sb.AppendFormat("  start: {0} ({1} in {2})\n  end: {3} ({4} in {5})\n", appointment.Start, appointment.StartInStartTimeZone,
                    appointment.StartTimeZone.ID, appointment.End, appointment.EndInEndTimeZone, appointment.EndTimeZone.ID);
                sb.AppendFormat("  location: {0}\n  resources: {1}\n  meeting status: {2}\n", appointment.Location, appointment.Resources, appointment.MeetingStatus);
                foreach (Recipient r in appointment.Recipients)
                {
                    sb.AppendFormat("  recipient: {0} <{1}> type {2}{3}\n", r.Name, r.Address, r.Type, r.Resolved ? " resolved" : "");
                }
            }
            Form window;
            if (windows.TryGetValue(Application.ActiveInspector(), out window))
            {
                Control region = window.Controls.OfType<MailSecurityFormRegion>().First();
                sb.AppendFormat("  form region: {0}, encrypted icon {1}, signed icon {2}, \"{3}\"\n", region.Visible ? "shown" : "hidden",
                    region.Controls["EncryptionStatusIcon"].Visible, region.Controls["SignatureStatusIcon"].Visible, region.Controls["labelMailSignatureInfo"].Text);
            }
            return sb.ToString().Replace("\n", Environment.NewLine);
        }

        // The ribbon XML of the active window, as Office asks the add-in for it.
        private XElement CustomUI(object window)
        {
            string id = "Microsoft.Outlook.Explorer";
            object item = window is Inspector ? ((Inspector)window).CurrentItem : null;
            if (item is AppointmentItem)
            {
                id = "Microsoft.Outlook.Appointment";
            }
            else if (item is MeetingItem)
            {
                id = "Microsoft.Outlook.MeetingRequest.Read";
            }
            else if (item is MailItem)
            {
                id = ((MailItem)item).EntryID == null ? "Microsoft.Outlook.Mail.Compose" : "Microsoft.Outlook.Mail.Read";
            }
            string xml = Ribbon.GetCustomUI(id);
            return String.IsNullOrEmpty(xml) ? null : XDocument.Parse(xml).Root;
        }

        private IEnumerable<XElement> Controls()
        {
            XElement ui = CustomUI(Application.ActiveWindow());
            return ui == null ? Enumerable.Empty<XElement>() : ui.Descendants().Where(e => e.Attribute("id") != null);
        }

        public string DescribeRibbon()
        {
            StringBuilder sb = new StringBuilder();
            foreach (XElement e in Controls())
            {
                IRibbonControl control = new RibbonControl((string)e.Attribute("id"), Application.ActiveWindow());
                sb.AppendFormat("{0} {1}", e.Name.LocalName, control.Id);
                Describe(sb, e, control, "label", "getLabel");
                Describe(sb, e, control, "description", "getDescription");
                Describe(sb, e, control, "visible", "getVisible");
                Describe(sb, e, control, "enabled", "getEnabled");
                if (e.Name.LocalName == "toggleButton")
                {
                    sb.AppendFormat(" pressed={0}", Pressed(control));
                }
                if (e.Attribute("getImage") != null)
                {
                    Bitmap image = (Bitmap)Call((string)e.Attribute("getImage"), control);
                    sb.Append(image == null ? " image=none" : string.Format(" image={0}x{1}", image.Width, image.Height));
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private void Describe(StringBuilder sb, XElement e, IRibbonControl control, string attribute, string callback)
        {
            object value = e.Attribute(callback) != null ? Call((string)e.Attribute(callback), control) : (string)e.Attribute(attribute);
            if (value != null)
            {
                sb.AppendFormat(" {0}=\"{1}\"", attribute, value);
            }
        }

        private bool Pressed(IRibbonControl control)
        {
            bool value;
            lock (pressed)
            {
                pressed.TryGetValue(control.Id + "/" + control.Context.GetHashCode(), out value);
            }
            return value;
        }

        public void Click(string id)
        {
            // Nothing checks the control's enabled or visible state before its onAction runs, so a
            // control that Office would grey out or hide can still be clicked here.
            XElement e = Controls().First(c => (string)c.Attribute("id") == id);
            IRibbonControl control = new RibbonControl(id, Application.ActiveWindow());
            if (e.Name.LocalName == "toggleButton")
            {
                bool now = !Pressed(control);
                lock (pressed)
                {
                    pressed[control.Id + "/" + control.Context.GetHashCode()] = now;
                }
                Call((string)e.Attribute("onAction"), control, now);
            }
            else
            {
                Call((string)e.Attribute("onAction"), control);
            }
        }

        public void Backstage()
        {
            XElement backstage = CustomUI(explorer).Descendants().First(e => e.Name.LocalName == "backstage");
            Call((string)backstage.Attribute("onShow"), explorer);
        }

        public bool Send()
        {
            // Outlook sends a meeting as a meeting request.
            AppointmentItem appointment = ActiveItem as AppointmentItem;
            // The meeting request passed to ItemSend carries only the sending account, not the
            // appointment's subject, times or recipients, which a request sent by Outlook carries.
            bool cancelled = Application.RaiseItemSend(appointment == null ? ActiveItem : new MeetingItem(Application) { SendUsingAccount = appointment.SendUsingAccount });
            if (!cancelled)
            {
                Close();
            }
            return cancelled;
        }

        public void Close()
        {
            Inspector inspector = Application.ActiveInspector();
            Form window;
            if (windows.TryGetValue(inspector, out window))
            {
                window.Controls.OfType<MailSecurityFormRegion>().First().RaiseFormRegionClosed();
                window.Close();
                windows.Remove(inspector);
            }
            inspector.RaiseClose();
        }

        public void Quit()
        {
            while (Application.ActiveInspector() != null)
            {
                Close();
            }
            // Shutdown is raised on every quit here, while Outlook by default does not raise the
            // add-in's Shutdown event when it closes.
            AddIn.OnShutdown();
        }

        // A ribbon callback of the add-in, called by name as Office does.
        private object Call(string method, params object[] args)
        {
            try
            {
                return Ribbon.GetType().GetMethod(method).Invoke(Ribbon, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static string Header(string headers, string name)
        {
            Match m = Regex.Match(headers, "^" + name + @":[ \t]*(.*?)\r$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : "";
        }

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id, object context)
            {
                Id = id;
                Context = context;
            }

            public string Id { get; private set; }
            public object Context { get; private set; }
            /// <summary>
            /// Tag is always an empty string here, whereas Office passes the value of the control's
            /// tag attribute from the ribbon XML.
            /// </summary>
            public string Tag { get { return ""; } }
        }

        // What the add-in invalidates is printed and kept.
        private class RibbonUI : IRibbonUI
        {
            private Host host;

            public RibbonUI(Host host)
            {
                this.host = host;
            }

            public void Invalidate()
            {
                InvalidateControl("*");
            }

            public void InvalidateControl(string ControlID)
            {
                lock (host.Invalidated)
                {
                    host.Invalidated.Add(ControlID);
                }
                host.output.WriteLine("invalidated " + ControlID);
                // No toggle button has getPressed, so Office shows an invalidated one unpressed.
                lock (host.pressed)
                {
                    foreach (string key in host.pressed.Keys.Where(k => ControlID == "*" || k.StartsWith(ControlID + "/")).ToList())
                    {
                        host.pressed.Remove(key);
                    }
                }
            }
        }
    }
}
