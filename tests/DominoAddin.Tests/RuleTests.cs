/*
 * Exercises the add-in's rules through the REST layer, account and delegate lookups, ribbon and
 * dialog logic, and the binary and MIME helpers, mostly inside Outlook.Run against the server at
 * Outlook.ServerAddress. Several tests change process-wide state: the back-off flag in
 * GlobalClass, GlobalClass.quotaResponse, the saved password in the registry and the delegate
 * access cache. Each of these tests puts that state back in a finally block, so later tests start
 * from the same state. ServeOnce stands up a one-shot HTTP server for a reply that the main server
 * does not give.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace DominoAddin.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        private static string Url(string path)
        {
            return "http://" + Outlook.ServerAddress + path;
        }

        /// <summary>
        /// A server on a free loopback port that answers one request with the given reply.
        /// </summary>
        private static string ServeOnce(string contentType, string body)
        {
            // Port 0 lets the system pick a free port; the real port is read from LocalEndpoint
            // after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepts one client asynchronously, so the URL can be returned before any request
            // arrives.
            listener.BeginAcceptTcpClient(r =>
            {
                using (TcpClient client = listener.EndAcceptTcpClient(r))
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] buffer = new byte[8192];
                    string request = "";
                    // Reads until the blank line that ends the headers; any request body is
                    // ignored.
                    while (!request.Contains("\r\n\r\n"))
                    {
                        request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    }
                    // Content-Length is the UTF-8 byte count, not the character count, so a
                    // non-ASCII body is not cut short.
                    byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: " + contentType + "\r\nContent-Length: " +
                        Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                    stream.Write(reply, 0, reply.Length);
                }
                // Because the listener stops after the first reply, a second request to the URL is
                // refused.
                listener.Stop();
            }, null);
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        }

        [Fact]
        public void RestBackOff_SkipsCallsAfterAnErrorUntilCleared()
        {
            Outlook.Run(() =>
            {
                // The flag must start clear; this relies on other tests clearing it in their
                // finally blocks.
                Assert.False(GlobalClass.skipRestCall());
                GlobalClass.setRestError();
                Assert.True(GlobalClass.skipRestCall());
                // While the flag is set, the call yields null even though the server could answer.
                Assert.Null(DominoRestServices.getRestData<DominoServices>(Url("/api")));
                GlobalClass.clearRestError();
                Assert.False(GlobalClass.skipRestCall());
                // The same URL now returns three services, which shows that the earlier null came
                // from the flag.
                Assert.Equal(3, DominoRestServices.getRestData<DominoServices>(Url("/api")).Services.Count);
            });
        }

        [Fact]
        public void UserAccount_ResolvesTheServersLinks()
        {
            Outlook.Run(() =>
            {
                // mailFile stays a server-relative path, while trashURL and the delegate URLs are
                // made absolute.
                Assert.Equal("/mail/boek.nsf/", UserAccount.mailFile);
                Assert.Equal(Url("/mail/boek.nsf/api/mail/trash"), UserAccount.trashURL);
                // The delegate name is escaped: the space becomes %20 and the slash becomes %2f.
                Assert.Equal(Url("/mail/boek.nsf/api/mail/delegates/Carl%20Dahl%2fOrg"), UserAccount.getDelegateResourceUrl("Carl Dahl/Org"));
                // A service that the server lists as not enabled is reported as the string
                // "disabled".
                Assert.Equal("disabled", UserAccount.getRESTServiceURL("Calendar"));
                Assert.Equal(new string[] { "Stockholm", "Oslo" }, RoomPickerForm.getSites());

                // A relative path that is set reads back as absolute; resetting it to "" keeps
                // other tests unaffected.
                UserAccount.pwURL = "/password";
                Assert.Equal(Url("/password"), UserAccount.pwURL);
                UserAccount.pwURL = "";

                // The first call matches when the servers agree and the canonical name belongs to
                // the same login; a different name or a different server fails.
                Assert.True(UserAccount.isSameUser(Outlook.ServerAddress, "Bo Ek/Org", Outlook.ServerAddress, Outlook.USER));
                Assert.False(UserAccount.isSameUser(Outlook.ServerAddress, "Anna Berg/Org", Outlook.ServerAddress, Outlook.USER));
                Assert.False(UserAccount.isSameUser("other:1", Outlook.USER, Outlook.ServerAddress, Outlook.USER));
                // An address other than the user's own counts as a delegated mailbox.
                Assert.True(UserAccount.testIfDelegateAccount("carl.dahl@example.com"));
                Assert.False(UserAccount.testIfDelegateAccount(Outlook.USER));
            });
        }

        [Fact]
        public void RestErrors_AWrongPasswordOrANonJsonReplyClearTheSavedPassword()
        {
            Outlook.Run(() =>
            {
                // The stored value is kept so that each step can put it back before the next error
                // is provoked.
                object saved = Registry.GetValue(Outlook.AccountKey + Outlook.USER, "Password", null);
                try
                {
                    // A rejected password throws instead of returning null, and it empties the
                    // saved password.
                    ArgumentException e = Assert.Throws<ArgumentException>(() => DominoRestServices.GetRestResponseFromURL(Url("/api"), "wrong"));
                    Assert.StartsWith("Invalid Password", e.Message);
                    Assert.Equal("", Registry.GetValue(Outlook.AccountKey + Outlook.USER, "Password", null));

                    Registry.SetValue(Outlook.AccountKey + Outlook.USER, "Password", saved);
                    // This path answers with a page rather than JSON; the call returns null and
                    // again empties the password.
                    Assert.Null(DominoRestServices.getRestData<DominoServices>(Url("/mail/boek.nsf/0/60718293A4B5C6D7E8F90A1B2C3D4E5F/?OpenDocument")));
                    Assert.Equal("", Registry.GetValue(Outlook.AccountKey + Outlook.USER, "Password", null));

                    Registry.SetValue(Outlook.AccountKey + Outlook.USER, "Password", saved);
                    // A JSON reply whose content type carries a charset parameter is parsed, and
                    // the password is left in place.
                    Assert.Single(DominoRestServices.getRestData<DominoServices>(ServeOnce("application/json; charset=UTF-8",
                        "{\"services\":[{\"name\":\"Mail\",\"enabled\":true,\"href\":\"/api/mail\"}]}")).Services);
                    Assert.Equal(saved, Registry.GetValue(Outlook.AccountKey + Outlook.USER, "Password", null));

                    // An unknown address gives null and also sets the back-off flag.
                    Assert.Null(DominoRestServices.getDelegateInfo("nobody@example.com"));
                    Assert.True(GlobalClass.skipRestCall());
                }
                finally
                {
                    // Restores the password and clears the flag even when an assertion above
                    // fails.
                    Registry.SetValue(Outlook.AccountKey + Outlook.USER, "Password", saved);
                    GlobalClass.clearRestError();
                }
                // The password property yields the value of the restored registry entry.
                Assert.Equal("bo1234", UserAccount.password);
            });
        }

        [Fact]
        public void QuotaStatus_FollowsTheWarningAndQuotaSizes()
        {
            Outlook.Run(() =>
            {
                SharedRibbon ribbon = ThisAddIn.sr;
                // enabled, quota, warning, used: details shown, cleanup offered, warning text
                object[][] cases =
                {
                    new object[] { false, "1000", "900", "500", false, false, "UnlimitedQuota" },
                    new object[] { true, "1000", "0", "1000", true, false, "DBMHelperText" },
                    new object[] { true, "1000", "0", "1001", true, true, "MailOverQuota" },
                    new object[] { true, "1000", "900", "900", true, false, "DBMHelperText" },
                    new object[] { true, "1000", "900", "901", true, true, "MailAlmostAtQuota" },
                    new object[] { true, "1000", "900", "1001", true, true, "MailOverQuota" },
                };
                // Tracing the table: with a warning size of "0" only the quota counts, so 1000
                // used of 1000 is still normal and 1001 is over quota. With a warning size of 900,
                // a usage of 900 is normal, 901 is almost full, and 1001 is over quota, which wins
                // over the warning. A disabled quota hides the details whatever the sizes.
                try
                {
                    foreach (object[] c in cases)
                    {
                        // Sizes are given as strings, and the ribbon getters read them from this
                        // static field.
                        GlobalClass.quotaResponse = new QuotaResponse() { enabled = (bool)c[0], quotaSize = (string)c[1], warningSize = (string)c[2], usedSize = (string)c[3] };
                        Assert.Equal(c[4], ribbon.MailQuotaDetailsGetVisible(null));
                        // The cleanup button and the warning image are shown together, so both
                        // checks use the same column.
                        Assert.Equal(c[5], ribbon.CleanupButtonGetVisible(null));
                        Assert.Equal(c[5], ribbon.MailQuotaUsageWarningImageGetVisible(null));
                        // StartsWith leaves room for any text the label adds after the translated
                        // message.
                        Assert.StartsWith(ThisAddIn.tr((string)c[6]), ribbon.MailQuotaUsageWarningLabelGetText(null));
                    }
                }
                finally
                {
                    // Reset so that other ribbon tests don't see the last case.
                    GlobalClass.quotaResponse = null;
                }
            });
        }

        [Fact]
        public void DelegateRights_MapToTheDialogAndToTextBothWays()
        {
            Outlook.Run(() =>
            {
                // read, create, edit, delete
                List<DelegateInfo.DelegateAccess> grants = new List<DelegateInfo.DelegateAccess>();
                // The five mail rows combine the four rights freely. Each calendar grant ties
                // create, edit and delete to the second column, so calendar grants are either
                // read-only or hold every right.
                foreach (bool[] r in new bool[][] { new[] { true, false, false, false }, new[] { true, true, false, false }, new[] { true, true, true, false }, new[] { true, true, false, true }, new[] { true, true, true, true } })
                {
                    grants.Add(new DelegateInfo.DelegateAccess() { what = "mail", read = r[0], create = r[1], edit = r[2], delete = r[3] });
                    grants.Add(new DelegateInfo.DelegateAccess() { what = "calendar", read = r[0], create = r[1], edit = r[1], delete = r[1] });
                }
                foreach (DelegateInfo.DelegateAccess grant in grants)
                {
                    // Each grant goes through a fresh dialog: PopulateData fills it, and
                    // getModificationResult must hand back the same user and the same rights.
                    DelegatePrivilegesForm form = new DelegatePrivilegesForm();
                    form.PopulateData(new DelegateInfo() { name = "Carl Dahl/Org", access = grant });
                    DelegateInfo result = form.getModificationResult();
                    Assert.Equal("Carl Dahl/Org", result.getUserId());
                    // On failure, the message shows the area and the grant's access text.
                    Assert.True(grant.SameAs(result.access), grant.what + " " + DelegationForm.DelegateInfoToAccessString(grant));
                    form.Dispose();
                }
                // A dialog that was never populated returns null.
                Assert.Null(new DelegatePrivilegesForm().getModificationResult());

                // grants[8] is the fifth mail row, which holds all rights; for mail they read as
                // read, edit, create and send, delete.
                Assert.Equal("read, edit, create and send, delete", DelegationForm.DelegateInfoToAccessString(grants[8]));
                // For calendar, create is plain "create", and unset rights are left out.
                Assert.Equal("read, create", DelegationForm.DelegateInfoToAccessString(new DelegateInfo.DelegateAccess() { what = "calendar", read = true, create = true }));
                // An unknown area gives an empty string.
                Assert.Equal("", DelegationForm.DelegateInfoToAccessString(new DelegateInfo.DelegateAccess() { what = "nothing" }));
            });
        }

        [Fact]
        public void NK2Writer_WritesHeaderEntriesAndFooterAndSkipsInvalidAddresses()
        {
            // Two records go in, and one of them has an address that is not an e-mail address.
            byte[] nk2 = new NK2Writer(new List<RecentContacts.PersonRecord>()
            {
                new RecentContacts.PersonRecord() { displayName = "Printer Room", email = "printer-room" },
                new RecentContacts.PersonRecord() { displayName = "Anna Berg", email = "anna.berg@example.com" },
            }).buildNK2();
            // The first twelve bytes are a fixed header, compared as they stand.
            Assert.Equal(new byte[] { 0x0D, 0xF0, 0xAD, 0xBA, 0x0A, 0, 0, 0, 1, 0, 0, 0 }, nk2.Take(12));
            // Must be 1, because only the record with a valid address is written.
            Assert.Equal(1u, BitConverter.ToUInt32(nk2, 12));
            // The uints at offsets 16, 20 and 24 are fixed values, compared as they stand.
            Assert.Equal(11u, BitConverter.ToUInt32(nk2, 16));
            Assert.Equal(0x6001001Fu, BitConverter.ToUInt32(nk2, 20));
            Assert.Equal(0x0013FD90u, BitConverter.ToUInt32(nk2, 24));
            // The uint at offset 36 is the byte length of the address that follows at offset 40,
            // stored as UTF-16 with its terminating NUL counted.
            int length = (int)BitConverter.ToUInt32(nk2, 36);
            Assert.Equal("anna.berg@example.com\0", Encoding.Unicode.GetString(nk2, 40, length));
            // The value right after the address confirms that the stored length was correct.
            Assert.Equal(0x0FFF0102u, BitConverter.ToUInt32(nk2, 40 + length));
            // The last twelve bytes are a fixed trailer.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0x50, 0x4D, 0xF4, 0x7D, 0x72, 0xB6, 0xCA, 0x01 }, nk2.Skip(nk2.Length - 12));
            // A null list gives an empty array, with no header either.
            Assert.Empty(new NK2Writer(null).buildNK2());
        }

        [Fact]
        public void Mime_DecodesQuotedPrintableAndBase64BodiesAndKeepsWhatItCannotRead()
        {
            Outlook.Run(() =>
            {
                // One mail item serves every case below.
                MailItem mail = new MailItem(Outlook.Host.Application);
                // Quoted-printable: =C3=A9 is two bytes decoded as UTF-8 to é, and an "=" before a
                // line break joins the lines while the next line's leading space stays, giving "au
                // lait". Underscores and angle brackets stay literal.
                Mime.convertMimeToMailItem("Content-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\nCaf=C3=A9 au=\r\n lait_1\r\n<Anna>", mail);
                Assert.Equal("Café au lait_1\r\n<Anna>", mail.Body);

                // A base64 body is decoded with the declared UTF-8 charset.
                Mime.convertMimeToMailItem("Content-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
                    Convert.ToBase64String(Encoding.UTF8.GetBytes("Hej då")), mail);
                Assert.Equal("Hej då", mail.Body);

                // Nested multipart: the outer boundary is quoted and followed by another
                // parameter, the inner boundary is bare, and the HTML part's charset is quoted.
                // The decoded HTML part ends up in HTMLBody.
                Mime.convertMimeToMailItem("Content-Type: multipart/mixed; boundary=\"out\"; x=1\r\n\r\n--out\r\nContent-Type: multipart/alternative; boundary=in\r\n" +
                    "\r\n--in\r\nContent-Type: text/plain\r\nContent-Transfer-Encoding: 7bit\r\n\r\nCafe\r\n--in\r\n" +
                    "Content-Type: text/html; charset=\"UTF-8\"; format=flowed\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\n<html>Caf=C3=A9</html>\r\n--in--\r\n--out--\r\n", mail);
                Assert.Equal("<html>Café</html>", mail.HTMLBody);

                // With no Content-Type header the message is not parsed; the raw text is attached
                // unchanged as message.mht.
                Mime.convertMimeToMailItem("Subject: no content type\r\n\r\nbody", mail);
                // Outlook attachment collections are indexed from 1.
                Assert.Equal("message.mht", mail.Attachments[1].FileName);
                Assert.Equal("Subject: no content type\r\n\r\nbody", Encoding.UTF8.GetString(mail.Attachments[1].Content));
            });
        }

        [Fact]
        public void DelegateAccessCache_KeepsTheServersAnswerUntilRefreshed()
        {
            Outlook.Run(() =>
            {
                const string ANNA = "anna.berg@example.com";
                // Reads, in the server's data, the rights that the test user holds in the other
                // mailbox.
                Func<DominoServer.Access> bosRights = () => Outlook.Server.Data.FindUser(ANNA).Delegates.First(d => d.Email == Outlook.USER).Access;
                // Passing true forces a fresh lookup, which also fills the cache.
                Assert.Equal("mail", OutlookInspector.getDelegateAccessInfo(ANNA, true).what);
                // Changes the rights on the server only; the cache still holds the old answer.
                Outlook.OnServer(ANNA, u => bosRights().What = "calendar");
                try
                {
                    // Without the flag, the cached "mail" comes back.
                    Assert.Equal("mail", OutlookInspector.getDelegateAccessInfo(ANNA).what);
                    Assert.Equal("calendar", OutlookInspector.getDelegateAccessInfo(ANNA, true).what);
                }
                finally
                {
                    Outlook.OnServer(ANNA, u => bosRights().What = "mail");
                    // Restoring the server and refreshing leaves the cache as other tests expect
                    // it.
                    OutlookInspector.getDelegateAccessInfo(ANNA, true);
                }
                // An unknown address gives null.
                Assert.Null(OutlookInspector.getDelegateAccessInfo("nobody@example.com"));
                // Clears the back-off flag in case the failed lookup set it.
                GlobalClass.clearRestError();
            });
        }

        [Fact]
        public void RoomFinder_EndTimesRunToMidnightOfTheNextDay()
        {
            Outlook.Run(() =>
            {
                RoomPickerForm form = new RoomPickerForm();
                ComboBox start = Outlook.Get<ComboBox>(form, "findRoomsStartTimePicker");
                ComboBox end = Outlook.Get<ComboBox>(form, "findRoomMeetingLenghtPicker");
                // 48 half-hour steps cover one day.
                Assert.Equal(48, start.Items.Count);
                Assert.Equal("09:00", start.Text);
                // Picking 22:00 limits the end list to half-hour steps up to midnight, which is
                // four items.
                start.SelectedIndex = start.FindStringExact("22:00");
                Assert.Equal(new string[] { "22:30", "23:00", "23:30", "00:00" }, end.Items.Cast<string>());
                // Index 3 is "00:00", two hours after the start.
                end.SelectedIndex = 3;
                Assert.Equal("2h 0min", Outlook.Get<Label>(form, "labelMeetingLen").Text);
                // Midnight counts as the start of the next day, not of the start day.
                Assert.Equal(form.getStartTime.Date.AddDays(1), form.getEndTime);
                // with no zone picked the times are this machine's
                Assert.Equal(form.getEndTime.ToUniversalTime(), form.getEndTimeinZone);
            });
        }

        [Fact]
        public void RoomFinder_ListsTheRoomsFreeAtTheChosenTimeInTheChosenZone()
        {
            Outlook.Run(() =>
            {
                // Sets up an appointment at 10:00 lasting 60 minutes before the finder is opened.
                Outlook.Host.Appointment(new DateTime(2025, 6, 2, 10, 0, 0), 60);
                // The zone list is read from a static field so that the index of a zone id can be
                // found.
                List<string> zones = Outlook.Get<List<string>>(typeof(RoomPickerForm), "timezoneIds");
                string[] listed = null;
                // The handlers are registered before the click at the end opens the finder; this
                // one runs once the site picker holds three entries.
                Outlook.Drive<RoomPickerForm>(f =>
                {
                    // 10:00 in Lisbon (WET, UTC+1 in June) is 09:00Z, when Oak Room is busy.
                    Outlook.Get<ComboBox>(f, "findRoomsTimezonePicker").SelectedIndex = zones.IndexOf("Europe/Lisbon");
                    ComboBox sites = Outlook.Get<ComboBox>(f, "findRoomsSitePicker");
                    sites.SelectedIndex = sites.FindStringExact("Stockholm");
                    // The second form's handler waits until listView1 is enabled, reads the listed
                    // item texts and then cancels.
                    Outlook.Drive<RoomPickerForm>(g =>
                    {
                        listed = Outlook.Get<ListView>(g, "listView1").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                        Outlook.Click(g, "buttonCancel");
                    }, g => Outlook.Get<ListView>(g, "listView1").Enabled);
                }, f => Outlook.Get<ComboBox>(f, "findRoomsSitePicker").Items.Count == 3);
                // Clicking the ribbon button opens the finder and runs the handlers above.
                Outlook.Host.Click("DominoRoomFinder");
                // Only the two rooms free at that time are listed.
                Assert.Equal(new string[] { "Birch Room/Stockholm/Org (4)", "Pine Hall/Stockholm/Org (20)" }, listed);
            });
        }

        [Fact]
        public void DataProtection_RoundTripsAndRefusesForeignData()
        {
            // The protected bytes must differ from the ASCII bytes of the input.
            byte[] secret = DataProtection.Protect("bo1234");
            Assert.NotEqual(Encoding.ASCII.GetBytes("bo1234"), secret);
            Assert.Equal("bo1234", DataProtection.Unprotect(secret));
            // A non-ASCII string survives the round trip.
            Assert.Equal("Bjärne", DataProtection.Unprotect(DataProtection.Protect("Bjärne")));
            // Bytes that Protect did not produce give null instead of an exception.
            Assert.Null(DataProtection.Unprotect(new byte[] { 1, 2, 3, 4 }));
        }
    }
}
