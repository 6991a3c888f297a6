using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace DominoAddin.Tests
{
    /// <summary>
    /// One test for each job the add-in offers, run as Outlook runs it: ribbon clicks on the
    /// Outlook stand-in, dialogs driven as the user would, results checked on the Domino
    /// stand-in or on the item.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Prefix that, with an internet header name appended, names that header as a property for
        /// PropertyAccessor, so the tests can read the X-IBM headers the add-in writes on a mail.
        /// </summary>
        private const string HEADER = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

        /// <summary>
        /// Checks what the add-in's start-up left behind; the first Outlook.Run waits until the
        /// stored sites are written and the background thread id is back at zero, so these values
        /// are already in place.
        /// </summary>
        [Fact]
        public void Start_LogsInWritesSettingsAndRunsTheBackgroundRequests()
        {
            Outlook.Run(() =>
            {
                Assert.True(ThisAddIn.m_DominoAddinShouldRun);
                Assert.Same(ThisAddIn.sr, Outlook.Host.Ribbon);
                Assert.Equal(Outlook.ServerAddress, UserAccount.dominoServer);
                // The harness stored this password, protected, under the account key before
                // starting the host, so this shows the add-in got it back in plain form.
                Assert.Equal("bo1234", UserAccount.password);
                // The third argument is the default for a missing value, so an unwritten
                // disableTNEF reads 0 and fails.
                Assert.Equal(1, Registry.GetValue(OutlookHost.Host.OUTLOOK_KEY + "Preferences", "disableTNEF", 0));
                Assert.Equal("1", Registry.GetValue(UserAccount.configSettingsKey, "CopyAsTableHTMLSetting", ""));
                Assert.Equal("http://" + Outlook.ServerAddress + "/api/freebusy/busytime?name=%NAME%@%SERVER%&format=icalendar",
                    Registry.GetValue(OutlookHost.Host.OUTLOOK_KEY + @"Options\Calendar\Internet Free/Busy\", "Read URL", ""));
                // Sites are stored joined by '#'; Outlook's start-up waits on this same value
                // before any test body runs.
                Assert.Equal("Stockholm#Oslo", Registry.GetValue(Outlook.AccountKey + Outlook.USER, "Stored Sites Info", ""));
                // The harness deletes this .nk2 file before starting the host, so its presence
                // shows it was written in this run.
                Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Outlook\", Outlook.PROFILE + ".nk2")));
                Assert.Contains("button AutoReplies", Outlook.Host.DescribeRibbon());
            });
        }

        [Fact]
        public void OutOfOffice_IsSetWithTheDialogShownAndTurnedOff()
        {
            Outlook.Run(() =>
            {
                Outlook.Drive<OOOForm>(f =>
                {
                    Outlook.Get<CheckBox>(f, "checkBoxEnabled").Checked = true;
                    Outlook.Get<TextBox>(f, "textBoxMessage").Text = "Back on Monday";
                    Outlook.Click(f, "buttonOK");
                });
                Outlook.Host.Click("AutoReplies");
                Outlook.OnServer(Outlook.USER, u =>
                {
                    Assert.True(u.Ooo.Enabled);
                    Assert.Equal("Back on Monday", u.Ooo.Message);
                });
                // Reads the out-of-office data back through the add-in's own REST helper, so the
                // server's answer must carry the message typed into the dialog.
                Assert.Equal("Back on Monday", DominoRestServices.getRestData<OOOResponse>(UserAccount.oooURL).message);
                Assert.Contains("labelControl label label=\"Automatic replies are turned on", Outlook.Host.DescribeRibbon());

                // a turn-off the server never gets leaves the replies shown on
                Outlook.Server.Stop();
                // With the server stopped, this turn-off cannot reach it.
                Outlook.Host.Click("Turnoff");
                // Restarts on the same port, because the add-in keeps the address it was given at
                // start.
                Outlook.Server.Start(Outlook.Server.Port);
                Assert.Contains("labelControl label label=\"Automatic replies are turned on", Outlook.Host.DescribeRibbon());

                // With the server back, the same click reaches it, and afterwards the Turn off
                // button is hidden.
                Outlook.Host.Click("Turnoff");
                Outlook.OnServer(Outlook.USER, u => Assert.False(u.Ooo.Enabled));
                Assert.Contains("button Turnoff label=\"Turn off\" visible=\"False\"", Outlook.Host.DescribeRibbon());
            });
        }

        [Fact]
        public void Quota_ShowsUsageWarningAndDetails()
        {
            Outlook.Run(() =>
            {
                // Worked sizes: 190464/1024 = 186 MB used of 204800/1024 = 200 MB, and
                // 190464/204800 = 0.93, the 93% in the details; 190464 is above the 184320 (180
                // MB) warning size, the almost-full case.
                Outlook.OnServer(Outlook.USER, u =>
                {
                    u.Quota.Enabled = true;
                    u.Quota.QuotaSize = "204800";
                    u.Quota.WarningSize = "184320";
                    u.Quota.UsedSize = "190464";
                });
                // Clears the add-in's held quota response, so the ribbon built next uses the sizes
                // just set on the server.
                GlobalClass.quotaResponse = null;
                string ribbon = Outlook.Host.DescribeRibbon();
                // The usage bar is checked as a 74x8 image and the warning icon as 16x16.
                Assert.Contains("imageControl MailQuotaUsageImage visible=\"True\" image=74x8", ribbon);
                Assert.Contains("imageControl MailQuotaUsageImage2 visible=\"True\" image=16x16", ribbon);
                Assert.Contains("label=\"Your mailbox is almost full.", ribbon);

                string usage = null;
                // The labels are copied out while the dialog is open and compared only after the
                // click that showed it has returned.
                Outlook.Drive<QuotaInfoForm>(f =>
                {
                    usage = Outlook.Get<Label>(f, "labelUsageValue").Text + " on " + Outlook.Get<Label>(f, "labelServerValue").Text;
                    Outlook.Click(f, "buttonOK");
                });
                Outlook.Host.Click("QuotaDetailsButton2");
                Assert.Equal("186 MB / 200 MB (93%) on " + Outlook.ServerAddress, usage);
            });
        }

        [Fact]
        public void EmptyTrash_DeletesEveryItemOnTheServer()
        {
            Outlook.Run(() =>
            {
                Outlook.OnServer(Outlook.USER, u =>
                {
                    u.Trash.Add(new DominoServer.Mail() { Unid = "AAAA0000BBBB1111CCCC2222DDDD3333", From = "Anna Berg/Org", Subject = "Old", Date = "2025-01-01T00:00:00Z" });
                    u.Trash.Add(new DominoServer.Mail() { Unid = "AAAA0000BBBB1111CCCC2222DDDD4444", From = "Anna Berg/Org", Subject = "Older", Date = "2024-01-01T00:00:00Z" });
                });
                // Both dialogs are queued before the click; the progress dialog is taken only once
                // its Close button is enabled.
                Outlook.Drive<MailCleanupForm>(f => Outlook.Click(f, "buttonOK"));
                Outlook.Drive<MailCleanupProgressForm>(f =>
                {
                    // The finished progress dialog must have a client height of 107.
                    Assert.Equal(107, f.ClientSize.Height);
                    Outlook.Click(f, "buttonClose");
                }, f => Outlook.Get<Button>(f, "buttonClose").Enabled);
                Outlook.Host.Click("MailBoxCleanupButton");
                Outlook.OnServer(Outlook.USER, u => Assert.Empty(u.Trash));
                // After the cleanup the Empty Trash button stays visible but disabled.
                Assert.Contains("button MailBoxCleanupButton label=\"Empty Trash\" visible=\"True\" enabled=\"False\"", Outlook.Host.DescribeRibbon());
            });
        }

        [Fact]
        public void ChangePassword_OpensTheServersPageOrSaysItIsDisabled()
        {
            Outlook.Run(() =>
            {
                Assert.Equal("http://" + Outlook.ServerAddress + "/changepassword", UserAccount.pwURL);
                Assert.Contains("button ChangePassword label=\"Change Password\" visible=\"True\"", Outlook.Host.DescribeRibbon());
                Outlook.Host.Click("ChangePassword");

                // The value "disabled" hides the button; the click after it still runs the
                // button's action, which must not throw.
                UserAccount.pwURL = "disabled";
                Assert.Contains("button ChangePassword label=\"Change Password\" visible=\"False\"", Outlook.Host.DescribeRibbon());
                Outlook.Host.Click("ChangePassword");
                // The field is static and shared by later tests, so it is not left at "disabled".
                UserAccount.pwURL = "";
            });
        }

        [Fact]
        public void AssignDelegates_AddsChangesAndRemovesADelegateOnTheServer()
        {
            Outlook.Run(() =>
            {
                // Reads the delegate's entry straight from the server data; each call below is
                // made inside OnServer, which holds the server lock.
                Func<DominoServer.DelegateEntry> carl = () => Outlook.Server.Data.FindUser(Outlook.USER).Delegates.FirstOrDefault(d => d.Name == "Carl Dahl/Org");
                // The dialog is taken once its list is empty, meaning the user has no delegates
                // yet; the address book is queued before the Add click that opens it.
                Outlook.Drive<DelegationForm>(f =>
                {
                    Outlook.SelectNames("Carl Dahl/Org");
                    Outlook.Click(f, "buttonAssignDelegatesAdd");
                    Outlook.Click(f, "buttonOK");
                }, f => Outlook.Get<ListView>(f, "listView1").Items.Count == 0);
                Outlook.Host.Click("AssignDelegate");
                // A newly added delegate gets "mail" access.
                Outlook.OnServer(Outlook.USER, u => Assert.Equal("mail", carl().Access.What));

                // The rights dialog is taken once its mail-all option is checked, which is how it
                // shows the mail access just set; choosing CC and access-all turns the server
                // entry into "calendar".
                Outlook.Drive<DelegationForm>(f =>
                {
                    Outlook.Get<ListView>(f, "listView1").Items[0].Selected = true;
                    Outlook.Drive<DelegatePrivilegesForm>(p =>
                    {
                        Outlook.Get<RadioButton>(p, "radioButtonCC").Checked = true;
                        Outlook.Get<RadioButton>(p, "radioButtonAccessAll").Checked = true;
                        Outlook.Click(p, "buttonOK");
                    }, p => Outlook.Get<RadioButton>(p, "radioButtonAccessMailAll").Checked);
                    Outlook.Click(f, "buttonPermissions");
                    Outlook.Click(f, "buttonOK");
                }, f => Outlook.Get<ListView>(f, "listView1").Items.Count == 1);
                Outlook.Host.Click("AssignDelegate");
                Outlook.OnServer(Outlook.USER, u => Assert.Equal("calendar", carl().Access.What));

                // Removing the delegate and pressing OK deletes the entry on the server.
                Outlook.Drive<DelegationForm>(f =>
                {
                    Outlook.Get<ListView>(f, "listView1").Items[0].Selected = true;
                    Outlook.Click(f, "buttonRemove");
                    Outlook.Click(f, "buttonOK");
                }, f => Outlook.Get<ListView>(f, "listView1").Items.Count == 1);
                Outlook.Host.Click("AssignDelegate");
                Outlook.OnServer(Outlook.USER, u => Assert.Null(carl()));

                // a change of rights for a delegate the server has just dropped queues nothing
                Outlook.OnServer(Outlook.USER, u => u.Delegates.Add(new DominoServer.DelegateEntry() { Type = "person", Name = "Carl Dahl/Org",
                    Access = new DominoServer.Access() { What = "calendar", Read = true, Create = true, Edit = true, Delete = true } }));
                // The delegate returns on the server with full calendar rights; the rights dialog
                // is taken once CC is checked, and while it is open the server drops the delegate
                // again, so its OK must not re-create the entry.
                Outlook.Drive<DelegationForm>(f =>
                {
                    Outlook.Get<ListView>(f, "listView1").Items[0].Selected = true;
                    Outlook.Drive<DelegatePrivilegesForm>(p =>
                    {
                        Outlook.OnServer(Outlook.USER, u => u.Delegates.Remove(carl()));
                        Outlook.Click(p, "buttonOK");
                    }, p => Outlook.Get<RadioButton>(p, "radioButtonCC").Checked);
                    Outlook.Click(f, "buttonPermissions");
                    Outlook.Click(f, "buttonOK");
                }, f => Outlook.Get<ListView>(f, "listView1").Items.Count == 1);
                Outlook.Host.Click("AssignDelegate");
                Outlook.OnServer(Outlook.USER, u => Assert.Null(carl()));
            });
        }

        [Fact]
        public void AccessAnothersAccount_WritesTheProfileFileWithTheDelegateServer()
        {
            Outlook.Run(() =>
            {
                // Deleting the PRF file first means the read below sees only this run's write.
                File.Delete(DelegateAccessAnothersAccountForm.getPRFFilePathName());
                Outlook.Drive<DelegateAccessAnothersAccountForm>(f =>
                {
                    Outlook.SelectNames("Anna Berg/Org");
                    // The select-name link has no button to click, so its handler is called by
                    // reflection with null sender and event args; the address book queued just
                    // before answers it.
                    Outlook.Call(f, "linkLabelSelectName_LinkClicked", null, null);
                    Outlook.Click(f, "buttonOK");
                });
                Outlook.Host.Click("AccessAnothersAccount");
                string prf = File.ReadAllText(DelegateAccessAnothersAccountForm.getPRFFilePathName());
                // Each expected line is wrapped in "\n" so a key matches only as a whole line, not
                // inside a longer value.
                Assert.Contains("\nProfileName=" + Outlook.PROFILE + "\n", prf);
                Assert.Contains("\nEASServer=" + Outlook.ServerAddress + "/traveler/delegate/" +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes("anna.berg@example.com")) + "\n", prf);
                Assert.Contains("\nEASUserName=" + Outlook.USER + "\n", prf);
            });
        }

        [Fact]
        public void FindRooms_AddsTheFreeRoomsAndSetsTheTime()
        {
            Outlook.Run(() =>
            {
                AppointmentItem appointment = Outlook.Host.Appointment(new DateTime(2025, 6, 2, 10, 0, 0), 60);
                string[] listed = null;
                // The outer dialog is taken once its site picker holds three entries; picking
                // Stockholm fills the same form's room list, so the inner Drive waits on that same
                // RoomPickerForm until the list is enabled.
                Outlook.Drive<RoomPickerForm>(f =>
                {
                    ComboBox sites = Outlook.Get<ComboBox>(f, "findRoomsSitePicker");
                    sites.SelectedIndex = sites.FindStringExact("Stockholm");
                    Outlook.Drive<RoomPickerForm>(g =>
                    {
                        ListView rooms = Outlook.Get<ListView>(g, "listView1");
                        listed = rooms.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                        // Items 0 and 2 are Birch Room and Pine Hall, in the listed order.
                        rooms.Items[0].Selected = true;
                        rooms.Items[2].Selected = true;
                        Outlook.Click(g, "buttonOK");
                    }, g => Outlook.Get<ListView>(g, "listView1").Enabled);
                }, f => Outlook.Get<ComboBox>(f, "findRoomsSitePicker").Items.Count == 3);
                Outlook.Host.Click("DominoRoomFinder");

                Assert.Equal(new string[] { "Birch Room/Stockholm/Org (4)", "Oak Room/Stockholm/Org (10)", "Pine Hall/Stockholm/Org (20)" }, listed);
                // Recipients are sorted by name so their order is not part of the check; type 3 is
                // Outlook's resource recipient type, olResource.
                Assert.Equal(new string[] { "Birch Room/Stockholm/Org <birch.room@example.com> type 3 resolved", "Pine Hall/Stockholm/Org <pine.hall@example.com> type 3 resolved" },
                    appointment.Recipients.Cast<Recipient>().Select(r => r.Name + " <" + r.Address + "> type " + r.Type + (r.Resolved ? " resolved" : "")).OrderBy(n => n));
                // Adding rooms leaves the meeting's 10:00 to 11:00 time as it was.
                Assert.Equal(new DateTime(2025, 6, 2, 10, 0, 0), appointment.Start);
                Assert.Equal(new DateTime(2025, 6, 2, 11, 0, 0), appointment.End);
            });
        }

        [Fact]
        public void OpenInBrowser_IsOfferedForOwnMailsWithADominoId()
        {
            Outlook.Run(() =>
            {
                // signed.eml must leave Open in Browser hidden, and mail.eml must show it with its
                // 30x30 image; the click on it must not throw.
                Outlook.Host.Read("signed.eml");
                Assert.Contains("button MailOpen label=\"Open in Browser\" visible=\"False\"", Outlook.Host.DescribeRibbon());
                Outlook.Host.Read("mail.eml");
                Assert.Contains("button MailOpen label=\"Open in Browser\" visible=\"True\" image=30x30", Outlook.Host.DescribeRibbon());
                Outlook.Host.Click("MailOpen");
            });
        }

        [Fact]
        public void EncryptAndSign_SetTheHeadersOnlyWhenSendingAsOneself()
        {
            Outlook.Run(() =>
            {
                // With no Notes ID password held, Encrypt first asks for one; cancelling leaves no
                // header set and the toggle unpressed.
                UserAccount.notesIdPassword = null;
                MailItem mail = Outlook.Host.Compose();
                Outlook.Drive<NotesPasswordForm>(f => Outlook.Click(f, "buttonCancel"));
                Outlook.Host.Click("MailEncrypt");
                Assert.Null(mail.PropertyAccessor.GetProperty(HEADER + "X-IBM-ENCRYPT"));
                Assert.Contains("toggleButton MailEncrypt label=\"Encrypt\" enabled=\"True\" pressed=False", Outlook.Host.DescribeRibbon());

                Outlook.Drive<NotesPasswordForm>(f =>
                {
                    Outlook.Get<TextBox>(f, "textBoxPW").Text = "id-secret";
                    Outlook.Click(f, "buttonOK");
                });
                Outlook.Host.Click("MailEncrypt");
                Outlook.Host.Click("MailSign");
                // Each pressed toggle writes "1" to its header, and the ID password goes in a
                // header of its own.
                Assert.Equal("1", mail.PropertyAccessor.GetProperty(HEADER + "X-IBM-ENCRYPT"));
                Assert.Equal("1", mail.PropertyAccessor.GetProperty(HEADER + "X-IBM-SIGN"));
                Assert.Equal("id-secret", mail.PropertyAccessor.GetProperty(HEADER + "X-IBM-NOTESIDPW"));

                Outlook.Host.Click("MailEncrypt");
                // Unpressing writes "0" rather than removing the header; the password header is
                // gone once both toggles are off.
                Assert.Equal("0", mail.PropertyAccessor.GetProperty(HEADER + "X-IBM-ENCRYPT"));
                Outlook.Host.Click("MailSign");
                Assert.Equal("0", mail.PropertyAccessor.GetProperty(HEADER + "X-IBM-SIGN"));
                Assert.Null(mail.PropertyAccessor.GetProperty(HEADER + "X-IBM-NOTESIDPW"));
                // Sending from another address disables Sign.
                Outlook.Host.From("carl.dahl@example.com");
                Assert.Contains("toggleButton MailSign label=\"Sign\" enabled=\"False\"", Outlook.Host.DescribeRibbon());
            });
        }

        [Fact]
        public void MailSecurityRegion_ShowsEncryptionAndSignature()
        {
            Outlook.Run(() =>
            {
                Outlook.Host.Read("signed.eml");
                // Show describes the form region; for signed.eml it shows both icons and the
                // signer's name.
                Assert.Contains("form region: shown, encrypted icon True, signed icon True, \"Signed by Anna Berg\"", Outlook.Host.Show());
                Outlook.Host.Read("mail.eml");
                Assert.Contains("form region: hidden", Outlook.Host.Show());

                // the marker named in another header signs nothing
                string question = Path.Combine(Path.GetTempPath(), "question.eml");
                File.WriteAllText(question, "From: Dan Fors <dan.fors@example.net>\r\nSubject: Why do some mails say X-IBM-SIGNED?\r\n\r\nDan");
                Outlook.Host.Read(question);
                Assert.Contains("form region: hidden", Outlook.Host.Show());
            });
        }

        [Fact]
        public void Diagnostics_ShowsTheSetupSetsTheTraceLevelAndReportsAProblem()
        {
            Outlook.Run(() =>
            {
                string[] shown = null;
                Outlook.Drive<DiagnosticForm>(f =>
                {
                    // The four boxes hold version, server, device id and log path, compared after
                    // the Diagnostics click returns.
                    shown = new string[] { "version_textBox", "server_textBox", "deviceid_textBox", "textBox1" }.Select(t => Outlook.Get<TextBox>(f, t).Text).ToArray();
                    // Index 4 of comboBox1 shows up afterwards as trace level "4".
                    Outlook.Get<ComboBox>(f, "comboBox1").SelectedIndex = 4;
                    // The report dialog is queued before button1, the click that opens it from
                    // within the diagnostics dialog.
                    Outlook.Drive<ReportProblemForm>(r =>
                    {
                        Outlook.Get<RichTextBox>(r, "richTextBox1").Text = "The quota bar is wrong";
                        Outlook.Click(r, "buttonSend");
                    });
                    Outlook.Click(f, "button1");
                    Outlook.Click(f, "buttonOK");
                });
                Outlook.Host.Click("Diagnostics");
                Assert.Equal(new string[] { "unknown", Outlook.ServerAddress, "OUTLOOKSTANDIN01", TraceMsg.LogFilePath }, shown);
                Assert.Equal("4", TraceMsg.TraceLvl);
                // The trace level is static, so it is set to "1" for the tests that follow.
                TraceMsg.TraceLvl = "1";

                // Report zips are ordered by name and the last one is taken as this run's; the
                // report text is its tpr.txt entry.
                string zip = Directory.GetFiles(Outlook.Server.UploadsFolder, "report_*.zip").OrderBy(z => z).Last();
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                using (StreamReader tpr = new StreamReader(archive.GetEntry("tpr.txt").Open()))
                {
                    string report = tpr.ReadToEnd();
                    Assert.Contains("Customer Description: The quota bar is wrong", report);
                    Assert.Contains("Stored Sites Info: Stockholm#Oslo", report);
                    // Config Settings is followed by a blank line before its first setting.
                    Assert.Contains("Config Settings:" + Environment.NewLine + Environment.NewLine + "HTTP_PROTOCOL: http://", report);
                }
            });
        }

        [Fact]
        public void About_ShowsTheVersion()
        {
            Outlook.Run(() =>
            {
                string version = null;
                Outlook.Drive<HelpForm>(f =>
                {
                    version = Outlook.Get<Label>(f, "labelVersion").Text;
                    Outlook.Click(f, "buttonOK");
                });
                Outlook.Host.Click("About");
                // The label reads "Version unknown", matching the "unknown" the diagnostics dialog
                // shows.
                Assert.Equal("Version unknown", version);
                // The help path for the current language ends in Help\IMAO.chm; the
                // ProductDocumentation click after it must not throw.
                Assert.EndsWith(Path.Combine("Help", "IMAO.chm"), SharedRibbon.getCurrentLanguageHelpPath());
                Outlook.Host.Click("ProductDocumentation");
            });
        }

        [Fact]
        public void OpenWindows_AreKeptTidyAndTheirButtonsRefreshed()
        {
            Outlook.Run(() =>
            {
                AppointmentItem appointment = Outlook.Host.Appointment(new DateTime(2025, 6, 2, 9, 0, 0), 60);
                // Cleared so that only the ribbon invalidations caused by the changes below are
                // counted.
                Outlook.Host.Invalidated.Clear();
                appointment.Location = "Birch Room;Pine Hall; Birch Room";
                appointment.Resources = "Oak Room; Oak Room";
                appointment.Body = "Agenda";
                appointment.MeetingStatus = OlMeetingStatus.olMeetingCanceled;
                // Duplicate names are dropped, including one after a leading space, and the rest
                // are joined with "; "; the body set before the meeting is cancelled ends up
                // empty.
                Assert.Equal("Birch Room; Pine Hall", appointment.Location);
                Assert.Equal("Oak Room", appointment.Resources);
                Assert.Equal("", appointment.Body);
                Assert.Contains("DominoRoomFinder", Outlook.Host.Invalidated);

                Outlook.Host.Compose();
                Outlook.Host.Invalidated.Clear();
                Outlook.Host.From("carl.dahl@example.com");
                // Changing the sender invalidates exactly MailSign and then MailEncrypt, in that
                // order.
                Assert.Equal(new string[] { "MailSign", "MailEncrypt" }, Outlook.Host.Invalidated);
            });
        }

        [Fact]
        public void Send_AsAnotherAccountWithoutCreateRightsIsCancelled()
        {
            Outlook.Run(() =>
            {
                // Bo may create in Carl's calendar only: a meeting goes, a mail does not.
                Outlook.Host.Appointment(new DateTime(2025, 6, 2, 10, 0, 0), 60);
                Outlook.Host.From("carl.dahl@example.com");
                // Of the three sends, only the mail from the other account's address returns true;
                // the meeting from that address and the user's own mail return false.
                Assert.False(Outlook.Host.Send());
                Outlook.Host.Compose();
                Outlook.Host.From("carl.dahl@example.com");
                Assert.True(Outlook.Host.Send());
                Outlook.Host.Compose();
                Assert.False(Outlook.Host.Send());
            });
        }

        [Fact]
        public void EncryptedMail_IsFilledFromTheServer()
        {
            Outlook.Run(() =>
            {
                // Reading encrypted.eml gives a mail whose HTML body and attachments come from the
                // server.
                MailItem mail = Outlook.Host.Read("encrypted.eml");
                Assert.StartsWith("<html><body><p>Hello Bo,</p>", mail.HTMLBody);
                // Outlook collections count from 1; the first attachment is the logo, by value,
                // with its content id in MAPI property 0x3712001E, PR_ATTACH_CONTENT_ID.
                Assert.Equal(2, mail.Attachments.Count);
                Assert.Equal("logo.png", mail.Attachments[1].FileName);
                Assert.Equal(OlAttachmentType.olByValue, mail.Attachments[1].Type);
                Assert.Equal("logo.png@example.com", mail.Attachments[1].PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E"));
                Assert.Equal("figures.csv", mail.Attachments[2].FileName);
                Assert.StartsWith("quarter,", Encoding.UTF8.GetString(mail.Attachments[2].Content));
            });
        }
    }
}
