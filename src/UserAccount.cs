/*
 * Keeps the active Outlook account's settings for the add-in in static fields: user name, server,
 * mail file, password and a set of REST service URLs. Most values are resolved lazily, in this
 * order: the getter checks its field, then the per-user registry key formed by baseKey plus
 * userName, and then queries the server's /api service list or a mailbox's links. The private
 * setter then prefixes relative hrefs with the server and writes the raw value back to the
 * registry. baseKey comes from scanning the current Outlook profile's account subkeys for a
 * matching name or address. userName is re-read from that key on each access, and a changed name
 * wipes most cached state through clearUserAccount. Outlook versions up to 15.0 store account
 * values as UTF-16 byte arrays and later ones as strings, so several readers branch on the parsed
 * version. The literal "disabled" stands in for a service that is off and is stored, compared and
 * returned in place of a URL.
 */
using System;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Text;
using System.Web;
using System.Net;
using System.Reflection;

namespace DominoAddin
{
    /// <summary>
    /// Every member is static, so a single set of fields describes whichever account baseKey
    /// currently resolves to, and all callers in the process share it.
    /// </summary>
    public class UserAccount
    {
        /// <summary>
        /// Value names stored under the per-user key, which is baseKey followed by userName; each
        /// is read and written by the property of matching purpose.
        /// </summary>
        private const string SAVEDSITENAMEKEY = "Last Selected Site Name";
        private const string STOREDSITESINFOKEY = "Stored Sites Info";
        /// <summary>
        /// Holds the time of the last site-list refresh in OOOForm.DATE_TIME_FORMAT, written by the
        /// storedSitesInfo setter only when the stored list is non-blank.
        /// </summary>
        private const string SITESINFOLASTUPDATEKEY = "Stored Sites Info Last Update";
        private const string RECENTCONTACTSURLKEY = "RECENT CONTACTS URL";
        private const string TRASHURLKEY = "TRASH URL";
        private const string DELEGATESURLKEY = "DELEGATES URL";
        /// <summary>
        /// Value names handed to getServiceURL, so that a URL saved by an earlier run is used
        /// before the server is asked.
        /// </summary>
        private const string FREEROOMS_URL_REG_KEY = "Freerooms URL";
        private const string DIRECTORIES_URL_REG_KEY = "Directories URL";
        private const string PWSTATS_URL_REG_KEY = "Pwstats URL";
        /// <summary>
        /// freeBusyURL and pwURL both pass this same value name to getServiceURL, so they share one
        /// stored settings URL.
        /// </summary>
        private const string IMASETTINGS_URL_REG_KEY = "Imasettings URL";

        /// <summary>
        /// An empty string in these fields means "not resolved yet"; the matching getters fill them
        /// on first use and clearUserAccount empties them again.
        /// </summary>
        private static String m_userName = "";
        private static String m_mailFile = "";
        private static String m_dominoServer = "";
        private static String m_oooURL = "";
        /// <summary>
        /// The password getter treats null, not empty, as unresolved; clearUserAccount and
        /// ClearPassword both set this to null.
        /// </summary>
        private static String m_password = "";

        /// <summary>
        /// Null makes the notesIdPassword getter show its dialog; any other value, including an
        /// empty one, is returned as is.
        /// </summary>
        private static String m_notesIdPassword = null;
        private static String m_basekey = "";
        private static String m_quotaURL = "";
        private static String m_freeRoomsURL = "";
        private static String m_directoriesURL = "";
        private static String m_freeBusyURL = "";
        private static String m_trashURL = "";
        private static String m_pwURL = "";
        private static String m_delegatesListURL = "";
        /// <summary>
        /// Filled once by the deviceID getter; clearUserAccount does not reset it, so it survives
        /// an account change.
        /// </summary>
        private static String m_deviceID = "";
        private static String m_addinVersion = "";
        /// <summary>
        /// Starts true, so loginCancelledByUser reports a cancelled login until the password getter
        /// obtains a password or AuthenticateWithServer runs.
        /// </summary>
        private static bool cancelledByUser = true;
        private static String m_configSettingsKey = "";
        private static string m_savedSiteName = "";
        private static string m_recentContactsURL = "";

        /// <summary>
        /// Cached directories response; null makes the directories getter fetch again, and
        /// clearUserAccount sets it back to null.
        /// </summary>
        private static DominoDirectories m_directoriesInfo;

        public static string savedSiteName
        {
            get
            {
                // When the registry value is empty as well, the cache stays empty and the registry
                // is read again on every call.
                if (m_savedSiteName == null || m_savedSiteName.Length == 0)
                {
                    string keyName = UserAccount.baseKey + UserAccount.userName;
                    m_savedSiteName = (string)Registry.GetValue(keyName, SAVEDSITENAMEKEY, "");
                }

                return m_savedSiteName;
            }

            set
            {
                // Null is ignored rather than written, and an unchanged value skips the registry
                // write; the registry is written before the field is updated.
                if (value == null || value.Equals(m_savedSiteName))
                {
                    return;
                }

                string keyName = UserAccount.baseKey + UserAccount.userName;
                Registry.SetValue(keyName, SAVEDSITENAMEKEY, value);
                m_savedSiteName = value;
            }
        }

       public static string addinVersion
        {
            get
            {
                string version = "";
                if (m_addinVersion == "")
                {
                    if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                    {
                        System.Deployment.Application.ApplicationDeployment ad = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
                        Version myVersion = ad.CurrentVersion;
                        version = myVersion.Major.ToString() + ":" +
                        myVersion.Minor.ToString() + ":" +
                        myVersion.Build.ToString() + ":" +
                        myVersion.Revision.ToString();
                    }
                    else
                    {
                        version = "unknown";
                    }

                    m_addinVersion = version;
                    TraceMsg.info("Add-in Version: " + version);
                }
                return m_addinVersion;
            }
            set
            {
                m_addinVersion = value;
            }
        }

        /// <summary>
        /// Returns the first four characters of Application.Version; for example, "16.0.1234.1000"
        /// gives "16.0". The result serves both as a registry path segment and, parsed as a float,
        /// as the switch between byte-array and string formats. With no add-in instance it falls
        /// back to "15.0".
        /// </summary>
        private static string GetOutlookVersion()
        {
            if (Globals.ThisAddIn == null)
            {
                return "15.0";
            }
            else
            {
                string version = Globals.ThisAddIn.Application.Version;
                return version.Substring(0, 4);
            }
        }

        /// <summary>
        /// Built once and then cached through the setter, which logs it.
        /// </summary>
        internal static String configSettingsKey
        {
            get
            {
                if (UserAccount.m_configSettingsKey == "")
                {
                    string assyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                    // Keeps the assembly's simple name, the text before the first comma of
                    // FullName. For example, "Foo, Version=..." under Outlook 16.0 gives
                    // HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Outlook\Addins\Foo\ConfigSettings.
                    assyName = assyName.Substring(0, assyName.IndexOf(","));

                    string ver = GetOutlookVersion();

                    string val = @"HKEY_CURRENT_USER\Software\Microsoft\Office\" + ver + @"\Outlook\Addins\" + assyName + @"\ConfigSettings";

                    configSettingsKey = val;
                }

                return UserAccount.m_configSettingsKey;
            }

            set
            {
                TraceMsg.Verbose("m_configSettingsPath set to " + value);
                m_configSettingsKey = value;
            }
        }

        /// <summary>
        /// Read from the "EAS DeviceId" value under baseKey on first use only. The result is cached
        /// for the life of the process unless the setter replaces it.
        /// </summary>
        public static string deviceID
        {
            get
            {
                if (UserAccount.m_deviceID == "")
                {
                    string basekey = UserAccount.baseKey;
                    string _deviceID = "";
                    string ver = GetOutlookVersion();
                    // The invariant culture lets "16.0" parse on systems whose decimal separator
                    // is a comma; the value is compared numerically, so "15.0" and below take the
                    // byte-array branch.
                    float fver = float.Parse(ver, CultureInfo.InvariantCulture.NumberFormat);

                    if (fver <= 15.0)
                    {
                        byte[] b = (byte[])(Registry.GetValue(basekey, "EAS DeviceId", ""));

                        // Up to 15.0 the value is REG_BINARY holding UTF-16 text, so the bytes are
                        // decoded with Encoding.Unicode.
                        _deviceID = System.Text.Encoding.Unicode.GetString(b);
                    }
                    else
                    {
                        _deviceID = (string)(Registry.GetValue(basekey, "EAS DeviceId", ""));
                    }
                    UserAccount.m_deviceID = _deviceID;
                    TraceMsg.info("Device ID: " + _deviceID);
                }
                return UserAccount.m_deviceID;
            }

            set
            {
                UserAccount.m_deviceID = value;
            }
        }

        /// <summary>
        /// Read by other code to tell whether the last password prompt was cancelled; the password
        /// getter and AuthenticateWithServer update it.
        /// </summary>
        public static bool loginCancelledByUser
        {
            get
            {
                return cancelledByUser;
            }

            set
            {
                TraceMsg.Verbose("loginCancelledByUser set to " + value);
                cancelledByUser = value;
            }
        }

        /// <summary>
        /// Empties every field tied to one account so that it is resolved again, and resets
        /// GlobalClass.useTLS12. The userName setter calls it when the name changes. savedSiteName,
        /// deviceID, the free/busy and password-change URLs, the config key and the add-in version
        /// keep their values.
        /// </summary>
        public static void clearUserAccount()
        {
            m_userName = "";
            m_mailFile = "";
            m_dominoServer = "";
            m_oooURL = "";
            m_password = null;
            m_notesIdPassword = null;
            m_quotaURL = "";
            m_freeRoomsURL = "";
            m_directoriesURL = "";
            m_directoriesInfo = null;
            m_delegatesListURL = "";
            m_recentContactsURL = "";

            // An empty base key makes the next baseKey read scan the profile again, so a different
            // active account gets its own key.
            UserAccount.m_basekey = "";
            m_trashURL = "";
            GlobalClass.useTLS12 = false;

            TraceMsg.info("User account info cleared");
        }

        /// <summary>
        /// Shows NotesPasswordForm only while nothing is cached. OK caches the entered text, even
        /// an empty one. Cancel, or any other dialog result, clears the cache and throws
        /// ArgumentException whose message starts with "Cancel", so callers must catch it.
        /// </summary>
        public static string notesIdPassword
        {
            get
            {
                NotesPasswordForm pwform = null;
                if (m_notesIdPassword == null)
                {
                    pwform = new NotesPasswordForm();

                    DialogResult result = pwform.ShowDialog();
                    // The text and the dialog result are read before Dispose, while the form still
                    // exists.
                    string pw = pwform.getPW;
                    pwform.Dispose();
                    if (result == DialogResult.Cancel)
                    {
                        notesIdPassword = null;
                        throw new ArgumentException("Cancel", "password get");
                    }

                    if (result == DialogResult.OK)
                        notesIdPassword = pw;
                    else
                    {
                        notesIdPassword = null;
                        throw new ArgumentException("Cancel", "password get");
                    }
                }

                return m_notesIdPassword;
            }
            set
            {
                m_notesIdPassword = value;
            }

        }

        // get information about the Domino user from the Outlook configuration
        public static string userName
        {
            // Rereads "EAS User" on every access instead of trusting the cache, so a switch to
            // another account is seen on the next read of any property that starts by reading
            // userName.
            get
            {
                string basekey = UserAccount.baseKey;

                string _userName = "";
                string ver = GetOutlookVersion();
                float fver = float.Parse(ver, CultureInfo.InvariantCulture.NumberFormat);
                if (fver <= 15.0)
                {
                    byte[] b = (byte[])(Registry.GetValue(basekey, "EAS User", ""));

                    _userName = System.Text.Encoding.Unicode.GetString(b);
                }
                else
                {
                    _userName = (string)(Registry.GetValue(basekey, "EAS User", ""));
                }

                // Removes embedded NUL characters. For example, UTF-16 bytes stored with a
                // terminator decode to "name\0", which would never equal the cached "name" and
                // would clear the account on every read.
                _userName = _userName.Replace("\0", string.Empty);
                // Assigning through the setter rather than the field is what runs clearUserAccount
                // when the name differs.
                userName = _userName; 

                return UserAccount.m_userName;
            }

            private set
            {
               
                // An unchanged name returns early, so repeated reads keep every cached URL and
                // password.
                if (value.Equals(m_userName))
                {
                    return;
                }

                TraceMsg.info("userName changed to " + value);
                // clearUserAccount also empties m_userName, so the new name is assigned after the
                // clear and not before.
                clearUserAccount();
                UserAccount.m_userName = value;
            }
        }

        /// <summary>
        /// Resolved when the field is empty or "disabled", so a disabled result is queried again on
        /// every read. The value is the user's inbox href cut back to its mail-file prefix.
        /// </summary>
        public static string mailFile
        {
            get
            {
                if (UserAccount.m_mailFile == "" || UserAccount.m_mailFile == "disabled")
                {
                    string _mailFile = getUserMailDirAndDBFileName(userName, dominoServer);
                    mailFile = _mailFile;
                }

                return UserAccount.m_mailFile;
            }

            private set
            {
                TraceMsg.info("mailFile set to " + value);
                UserAccount.m_mailFile = value;
            }
        }

        // Get the current profile name for Outlook
        public static string getCurrentProfileName()
        {
            // The profile name becomes one segment of the registry path that baseKey and
            // testIfDelegateAccount build.
            string profileName = null;

            profileName = Globals.ThisAddIn.Application.ActiveExplorer().Session.CurrentProfileName;

            TraceMsg.info("Current Profile: " + profileName);
            return profileName;
        }

        // Given a string representation of an integer makes it 8 characters and increments the #
        // e.g. 1 becomes 00000002
        private static string GetNextString(string s)
        {
            // Parses s as Int32, adds one and zero-pads the result to eight digits; for example,
            // "41" gives "00000042". Null converts to 0 and yields "00000001", while non-numeric
            // text throws FormatException.
            return string.Format("{0:D8}", Convert.ToInt32(s) + 1);
        }

        // Gets the subkey, but since there are mutliple instances of it and no other unique way of identifying it,
        // we compare it to the email address and return the matching key as unique
        private static string getCurrentAccountNumber(string currentProfileKey, string curEmailAddr = null)
        {

            // With no address, each candidate's "Display Name" is compared with the session's
            // CurrentUser.Name; with an address, its "EMail" value is compared with curEmailAddr.
            // The first subkey that matches supplies the returned account number.
            string currentAccount = "";
            string curUser = null;

            if (curEmailAddr == null)
            {
                curUser = Globals.ThisAddIn.Application.ActiveExplorer().Session.CurrentUser.Name;
            }
            else
            {
                curUser = curEmailAddr;
            }

            // The path is relative to HKEY_CURRENT_USER, and every subkey under it is a candidate
            // account.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@currentProfileKey);

            foreach (string subkey in rk.GetSubKeyNames())
            {
                RegistryKey subFolder = rk.OpenSubKey(subkey);
                if (subFolder != null)
                {
                    try
                    {
                        // The format check runs for each subkey. Up to 15.0 these values are
                        // REG_BINARY UTF-16; later versions store strings.
                        string ver = GetOutlookVersion();
                        float fver = float.Parse(ver, CultureInfo.InvariantCulture.NumberFormat);

                        if (fver <= 15.0)
                        {
                            // RegistryKey.ToString() gives the full path including the hive name,
                            // which is the form Registry.GetValue expects. Subkeys without an "EAS
                            // Server URL" value are skipped, so only accounts with a server are
                            // compared.
                            byte[] serverBytes = (byte[])(Registry.GetValue(subFolder.ToString(), "EAS Server URL", null));
                            if (serverBytes == null)
                            {
                                continue;
                            }

                            byte[] s = null;
                            if (curEmailAddr == null)
                            {
                                s = (byte[])(Registry.GetValue(subFolder.ToString(), "Display Name", null));
                            }
                            else
                            {
                                s = (byte[])(Registry.GetValue(subFolder.ToString(), "EMail", null));
                            }

                            if (s != null)
                            {
                                currentAccount = System.Text.Encoding.Unicode.GetString(s);
                                // NUL characters left by the byte-array decoding are stripped so
                                // that the ordinal comparison with curUser can succeed.
                                currentAccount = currentAccount.Replace("\0", "");
                            }
                        }
                        else
                        {

                            string server = (string)(Registry.GetValue(subFolder.ToString(), "EAS Server URL", null));
                            if (server == null)
                            {
                                continue;
                            }

                            System.String s = null;
                            if (curEmailAddr == null)
                            {
                                s = (string)(Registry.GetValue(subFolder.ToString(), "Display Name", null));
                            }
                            else
                            {
                                s = (string)(Registry.GetValue(subFolder.ToString(), "EMail", null));
                            }

                            if (s != null)
                            {
                                currentAccount = s;
                                currentAccount = currentAccount.Replace("\0", "");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        TraceMsg.Error(e);
                        throw e;
                    }

                    // The comparison is ordinal and case-sensitive, so names that differ only in
                    // case do not match.
                    if (currentAccount.Equals(curUser))
                    {
                        TraceMsg.info("Current profile: " + subkey.ToString());
                        return subkey.ToString();
                    }
                }
            }
            // No subkey matched, so callers receive ArgumentException "Profile not found". baseKey
            // passes this on, as does every property that builds on it.
            TraceMsg.Error("No EAS profile found matching " + curUser);
            throw new ArgumentException("Profile not found", "");
        }
        // Get base key that is used to query for property keys
        public static string baseKey
        {
            // Built once and cached until clearUserAccount empties it. For example, profile
            // "Outlook" under 16.0 with matching subkey "00000003" gives
            // HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Outlook\Profiles\Outlook, then the
            // fixed endRegPath segment, then 00000003\. The trailing backslash lets callers append
            // userName to form the per-user key.
            get
            {
                if (UserAccount.m_basekey == "")
                {
                    string ver = GetOutlookVersion();
                    
                    string profileKey = @"Software\Microsoft\Office\" + ver + @"\Outlook\Profiles\";
                    string currentProfile = getCurrentProfileName();
                    string endRegPath = @"\9375CFF0413111d3B88A00104B2A6676\";

                    string currentProfileKey = profileKey + currentProfile + endRegPath;

                    string accountNum = getCurrentAccountNumber(currentProfileKey);
                    string key = @"HKEY_CURRENT_USER\" + @currentProfileKey + accountNum + @"\";

                    UserAccount.m_basekey = key;
                    TraceMsg.info("Basekey set to " + key);
                }

                return UserAccount.m_basekey;
            }
        }

        /// <summary>
        /// Finds the account in the current profile whose "EMail" equals curMailAddr, and reports
        /// true when its server URL contains "traveler/delegate". No matching account throws
        /// ArgumentException from getCurrentAccountNumber instead of returning false.
        /// </summary>
        public static bool testIfDelegateAccount(string curMailAddr)
        {
           
            string ver = GetOutlookVersion();

            string profileKey = @"Software\Microsoft\Office\" + ver + @"\Outlook\Profiles\";
            string currentProfile = getCurrentProfileName();
            string endRegPath = @"\9375CFF0413111d3B88A00104B2A6676\";

            string currentProfileKey = profileKey + currentProfile + endRegPath;

            string accountNum = getCurrentAccountNumber(currentProfileKey, curMailAddr);
            string key = @"HKEY_CURRENT_USER\" + @currentProfileKey + accountNum + @"\";

            object serverFromRegistry = null;
            // With a null default, a missing value skips the check. The value may come back as a
            // string or as bytes, so the next statement handles either.
            serverFromRegistry = Registry.GetValue(key.ToString(), "EAS Server URL", (byte[])null);
            if (serverFromRegistry != null)
            {
                string server = serverFromRegistry as string ?? System.Text.Encoding.Unicode.GetString((byte[])serverFromRegistry);
                server = server.Replace("\0", "");
                if (server.Contains(@"traveler/delegate"))
                {
                    return true;
                }
            }
            return false;
        }

        // Get information for each site which includes the URLs for the various rest services
        public static string storedSitesInfo
        {
            //We'll store it in a registry key
            get
            {
                // Reading userName first lets an account change clear caches before the per-user
                // key is built.
                string userName = UserAccount.userName;
                String keyname = UserAccount.baseKey + userName;
                DateTime lastUpdate;

                // The stored list is refreshed when the timestamp is missing, blank or unparsable,
                // or is more than 24 hours old.
                bool updateSites = true;
                String lastUpdateTime = (string)Registry.GetValue(keyname, SITESINFOLASTUPDATEKEY, "");
                if (lastUpdateTime.Trim().Length != 0)
                {
                    bool success = DateTime.TryParseExact(
                            lastUpdateTime,
                            OOOForm.DATE_TIME_FORMAT, null, System.Globalization.DateTimeStyles.None,
                            out lastUpdate);
                    if (success)
                    {
                        // The cutoff is 24 hours before now. A last update 23 hours ago compares
                        // later than the cutoff, so val is positive and the stored list is kept;
                        // one 25 hours ago triggers a refresh.
                        DateTime moment = DateTime.Now.Subtract(new TimeSpan(24, 0, 0));

                        int val = lastUpdate.CompareTo(moment);

                        if (val > 0)
                        {
                            updateSites = false;
                 }
                    }
                }

                string sitesInfo = (string)Registry.GetValue(keyname, STOREDSITESINFOKEY, "");
                // A blank stored list forces a refresh whatever the timestamp says.
                if (sitesInfo.Trim().Length == 0 || updateSites)
                {
                    List<string> s = RoomPickerForm.getSites();
                    StringBuilder sb = new StringBuilder();
                    foreach (String str in s)
                    {
                        sb.Append(str);
                        sb.Append("#");
                    }

                    // An empty site list returns "" without writing to the registry, so the next
                    // read asks RoomPickerForm again.
                    if (sb.ToString().Length == 0)
                    {
                        return "";
                    }

                    // Drops the trailing separator; for example, sites "A" and "B" build "A#B#",
                    // which becomes "A#B".
                    String sites = sb.ToString(0, sb.Length - 1);
                    // The setter stores the list and stamps the refresh time.
                    storedSitesInfo = sites;
                    sitesInfo = sites;
                }
                return sitesInfo;
            }
            
            set
            {
                string basekey = UserAccount.baseKey;
                string userName = UserAccount.userName;

                string keyname = basekey + userName;
                Registry.SetValue(keyname, STOREDSITESINFOKEY, value);

                // The timestamp is written only for a non-blank list, so a blank list is refreshed
                // on the next read.
                if (value != null && value.Trim().Length != 0)
                {
                    Registry.SetValue(keyname, SITESINFOLASTUPDATEKEY, DateTime.Now.ToUniversalTime().ToString(OOOForm.DATE_TIME_FORMAT));
                }
            }
        }

        //get information about the Domino Server from the Outlook Configuration
        public static string dominoServer
        {
            // Reading userName first means a changed account has already emptied m_dominoServer
            // before the cache check.
            get
            {
                //ensure we get the username from the outlook configuration
                string userName = UserAccount.userName;

                if (UserAccount.m_dominoServer == "")
                {
                    byte[] b = null;
                    string basekey = UserAccount.baseKey;
                    string ver = GetOutlookVersion();
                    string _dominoServer = "";
                    float fver = float.Parse(ver, CultureInfo.InvariantCulture.NumberFormat);

                    if (fver <= 15.0)
                    {
                        b = (byte[])(Registry.GetValue(basekey, "EAS Server URL", 0));
                        _dominoServer = System.Text.Encoding.Unicode.GetString(b);
                    }
                    else
                    {
                        _dominoServer = (string)(Registry.GetValue(basekey, "EAS Server URL", ""));
                    }

                    // A server URL containing the literal host below is refused with an exception
                    // instead of being cached.
                    if (!_dominoServer.ToLower().Contains("m.hotmail.com"))
                    {
                        // Going through the setter writes the NUL-stripped URL both to the field
                        // and to the "DominoServer" value under the per-user key.
                        dominoServer = _dominoServer.Replace("\0", "");
                    }
                    else
                    {
                        throw new Exception("Invalid server");
                    }
                }

                return UserAccount.m_dominoServer;
            }

            private set
            {
                // The field is assigned before userName and baseKey are read, because those reads
                // build the registry key used for the write.
                UserAccount.m_dominoServer = value;
                String userName = UserAccount.userName;
                string keyname = UserAccount.baseKey + userName;

                TraceMsg.info("Domino server set to " + UserAccount.m_dominoServer);
                Registry.SetValue(keyname, "DominoServer", value);
            }
        }
        public static string recentContactsURL
        {
            // Reading userName first lets an account change empty the cache before it is checked.
            get
            {
                string userName = UserAccount.userName;

                if (UserAccount.m_recentContactsURL == "")
                {
                    string basekey = UserAccount.baseKey;
                    String recentContactsURL = "";

                    recentContactsURL = (string)Registry.GetValue(basekey + userName, RECENTCONTACTSURLKEY, "");
                    // A stored "disabled" is treated as unset: the registry value is overwritten
                    // with "" through the setter and the link is looked up again.
                    if (recentContactsURL == "disabled")
                    {
                        recentContactsURL = "";
                        UserAccount.recentContactsURL = "";
                    }

                    if (recentContactsURL == "")
                    {
                        // Takes the "recentsentcontacts" link from the Mail service's mailbox
                        // list; getLinkForUser returns "disabled" when that fails.
                        recentContactsURL = getLinkForUser("Mail", "recentsentcontacts");
                    }

                    UserAccount.recentContactsURL = recentContactsURL;
                }
                else if (UserAccount.m_recentContactsURL.Equals("disabled"))
                {
                    TraceMsg.Error("recentContacts disabled");
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("MailServiceDisabled"));
                }

                return UserAccount.m_recentContactsURL;

            }

            private set
            {
                UserAccount.m_recentContactsURL = value;

                // Relative hrefs get the protocol and server in front. For example,
                // "/mail/x.nsf/api/r" becomes HTTP_PROTOCOL + server + "/mail/x.nsf/api/r". Blank
                // values and "disabled" are left alone.
                if (!UserAccount.m_recentContactsURL.StartsWith("http") &&
                    UserAccount.m_recentContactsURL.Trim().Length != 0 &&
                    UserAccount.m_recentContactsURL != "disabled")
                {
                    UserAccount.m_recentContactsURL = GlobalClass.HTTP_PROTOCOL +
                        UserAccount.m_dominoServer + UserAccount.m_recentContactsURL;
                }

                // The registry receives the raw value passed in, not the prefixed field, so the
                // next run prefixes it again; "disabled" is never written.
                if (!UserAccount.m_recentContactsURL.Equals("disabled"))
                {
                    string basekey = UserAccount.baseKey;
                    string userName = UserAccount.userName;

                    string keyname = basekey + userName;
                    Registry.SetValue(keyname, RECENTCONTACTSURLKEY, value);
                }
            }
        }

        public static string trashURL
        {
            // Same resolution as recentContactsURL, using the "trash" link and the TRASH URL
            // value.
            get
            {
                string userName = UserAccount.userName;

                if (UserAccount.m_trashURL == "")
                {
                    string basekey = UserAccount.baseKey;
                    String trashURL = "";

                    trashURL = (string)Registry.GetValue(basekey + userName, TRASHURLKEY, "");
                    if (trashURL == "disabled")
                    {
                        trashURL = "";
                        UserAccount.trashURL = "";
                    }

                    if (trashURL == "")
                    {
                        trashURL = getLinkForUser("Mail", "trash");
                    }

                    UserAccount.trashURL = trashURL;
                }
                else if (UserAccount.m_trashURL.Equals("disabled"))
                {
                    TraceMsg.Error("trashURL disabled");
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("MailServiceDisabled"));
                }

                return UserAccount.m_trashURL;

            }

            // A relative href is prefixed with the protocol and server in the field only. The raw
            // value is stored unless it is "disabled".
            private set
            {
                UserAccount.m_trashURL = value;

                if (!UserAccount.m_trashURL.StartsWith("http") &&
                    UserAccount.m_trashURL.Trim().Length != 0 &&
                    UserAccount.m_trashURL != "disabled")
                {
                    UserAccount.m_trashURL = GlobalClass.HTTP_PROTOCOL +
                        UserAccount.m_dominoServer + UserAccount.m_trashURL;
                }

                if (!UserAccount.m_trashURL.Equals("disabled"))
                {
                    string basekey = UserAccount.baseKey;
                    string userName = UserAccount.userName;

                    string keyname = basekey + userName;
                    Registry.SetValue(keyname, TRASHURLKEY, value);
                }
            }
        }
        public static string delegatesListURL
        {
            // Same resolution as recentContactsURL, using the "delegates" link and the DELEGATES
            // URL value.
            get
            {
                string userName = UserAccount.userName;

                if (UserAccount.m_delegatesListURL == "")
                {
                    string basekey = UserAccount.baseKey;
                    String delegatesListURL = "";

                    delegatesListURL = (string)Registry.GetValue(basekey + userName, DELEGATESURLKEY, "");
                    if (delegatesListURL == "disabled")
                    {
                        delegatesListURL = "";
                        UserAccount.delegatesListURL = "";
                    }

                    if (delegatesListURL == "")
                    {
                        delegatesListURL = getLinkForUser("Mail", "delegates");
                    }

                    UserAccount.delegatesListURL = delegatesListURL;
                }
                else if (UserAccount.m_delegatesListURL.Equals("disabled"))
                {
                    TraceMsg.Error("delegatesListURL disabled");
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("MailServiceDisabled"));
                }

                return UserAccount.m_delegatesListURL;

            }

            // Unlike the other URL setters, this one keeps "disabled" in the field and returns
            // before any registry write. "" is written to the registry, which replaces a stored
            // "disabled" when the getter resets it.
            private set
            {
                UserAccount.m_delegatesListURL = value;

                if (value != "")
                {
                    if (UserAccount.m_delegatesListURL.Equals("disabled"))
                    {
                        TraceMsg.Error("delegatesListURL disabled");
                        return;
                    }

                    if (!UserAccount.m_delegatesListURL.StartsWith("http"))
                    {
                        UserAccount.m_delegatesListURL = GlobalClass.HTTP_PROTOCOL + 
                            UserAccount.m_dominoServer + UserAccount.m_delegatesListURL;
                    }
                }
                
                string basekey = UserAccount.baseKey;
                string userName = UserAccount.userName;

                string keyname = basekey + userName;
                Registry.SetValue(keyname, DELEGATESURLKEY, value);
            }
        }
        
        /// <summary>
        /// Reading delegatesListURL may query the server and show an error box; a disabled service
        /// throws instead of returning a URL.
        /// </summary>
        public static string getDelegateResourceUrl(string who)
        {
            if (delegatesListURL.Equals("disabled"))
            {
                TraceMsg.Error("DelegateResourceUrl disabled");
                throw new Exception ("Delegation service disabled");
            }

            // UrlEncode turns spaces into '+', so they are changed to "%20" for a path segment.
            // For example, "A B/C" becomes "A+B%2fC" and then "A%20B%2fC".
            string codedWho = HttpUtility.UrlEncode(who);
            string encodedWho = codedWho.Replace("+", "%20");

            return delegatesListURL + "/" + encodedWho;
        }

        /// <summary>
        /// Returns the distinguished name of the first mailbox's owner from the Mail service. It
        /// returns "disabled" when the service is off, and "" when the request or lookup fails.
        /// </summary>
        private static string getDistinguishedName()
        {
            string restFile = getRESTServiceURL("Mail");

            if (restFile.Equals("disabled"))
            {
                TraceMsg.Error("Mail Rest server URL disabled");
                return "disabled";
            }

            try
            {
                DominoMailBoxes list = DominoRestServices.getRestData<DominoMailBoxes>(restFile);
                return list.mailboxes[0].owner.distinguishedName;
            }
            catch (Exception e)
            {
                TraceMsg.Error("Unable to get DistinguishedName for " + userName);
                TraceMsg.Verbose(e.Message);
            }


            return "";
        }

        // get mail file to check if two users are determining if they share
        // the same mailfile (.e.g do they have the same email address) using 
        // the Domino REST API
        private static String getUserMailDirAndDBFileName(String who, String server)
        {
            // The server is passed explicitly so a delegate's server can be queried instead of the
            // cached one.
            String restFile = getRESTServiceURL("Mail", server);

            if (restFile.Equals("disabled"))
            {
                TraceMsg.Error("Mail Rest server URL disabled");
                return "disabled";
            }

            // Filters the mailbox list by owner, with the name encoded the same way as in
            // getDelegateResourceUrl.
            restFile = restFile + "?" + "owner=" + HttpUtility.UrlEncode(who).Replace("+", "%20");

            String fileUrl = "";

            try
            {
                // get the mailfile url as a string ... this can then be used
                // in subsequent API calls to get the actual data
                DominoMailBoxes mailFileList = DominoRestServices.getRestData<DominoMailBoxes>(restFile);
                if (mailFileList == null || mailFileList.mailboxes == null || mailFileList.mailboxes.Count == 0)
                {
                    throw new ArgumentException("Unable to get mail file info");
                }

                // Only the first returned mailbox is examined.
                DominoMailBoxes.mailbox box = mailFileList.mailboxes[0];

                // loop through the links until we find the inbox in the URL
                foreach (DominoMailBoxes.link l in box.links)
                {
                    if (l.rel.Equals("inbox"))
                    {
                        int idx = l.href.IndexOf("api/mail/inbox", 1);
                        fileUrl = l.href.Remove(idx);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                TraceMsg.Error("Unable to get email address for " + who);
            }

            return fileUrl;
        }

        // Is user "name1" the same user as user "name2"
        public static bool isSameUser(String ser1, String name1, String ser2, String name2)
        {
            TraceMsg.Verbose("isSameUser: comparing " + name1 + ", " + ser1 + 
                " to " + name2 + ", " + ser2);
            if (!ser1.Trim().Equals(ser2.Trim()))
            {
                TraceMsg.Verbose("isSameUser: Delegate must have same server as listed in profile");
                return false;
            }

            String f1 = getUserMailDirAndDBFileName(name1, ser1);
            // An empty result means the lookup failed, and that becomes an exception rather than a
            // false answer.
            if (f1.Equals(""))
            {
                throw new Exception("Unable to get mail file info");
            }

            String f2 = getUserMailDirAndDBFileName(name2, ser2);
            if (f2.Equals(""))
            {
                throw new Exception("Unable to get mail file info");
            }

            TraceMsg.Verbose("isSameUser: " + f1 + " : " + f2);

            // A disabled Mail service shows an error box and returns false instead of comparing.
            if (f1.Equals("disabled") || f2.Equals("disabled"))
            {
                ThisAddIn.MessageBoxError(string.Format(ThisAddIn.tr("RestServiceNotEnabled"), "Mail"));
                return false;
            }

            return f1.Equals(f2);
        }

        // get OOO URL
        public static String oooURL
        {
            // Resolved when empty or "disabled", so a disabled result is looked up again on each
            // read.
            get
            {
                string userName = UserAccount.userName;
                if (UserAccount.m_oooURL == "" || UserAccount.m_oooURL == "disabled")
                {
                    string basekey = UserAccount.baseKey;
                    String oooURL = "";
                
                    oooURL = (string)Registry.GetValue(basekey + userName, "OOO URL", "");
                    if (oooURL == "")
                    {
                        // Uses the "ooo" link of the Mail service; a missing link or failure
                        // yields "disabled".
                        oooURL = getLinkForUser("Mail", "ooo");
                    }

                    UserAccount.oooURL = oooURL;
                }
                return UserAccount.m_oooURL;
            }
            private set
            {
                // The error box appears only when the cache changes to "disabled", not on repeated
                // disabled results; "disabled" is cached but not written to the registry.
                if (value.Equals("disabled"))
                {
                    TraceMsg.Error("ooo disabled");
                    if (!UserAccount.m_oooURL.Equals("disabled"))
                    {
                        ThisAddIn.MessageBoxError(ThisAddIn.tr("OOODisabledOnMailFile"));
                    }

                    UserAccount.m_oooURL = value;
                    return;
                }

                // A relative href is prefixed with the protocol and server, while the registry
                // receives the raw value.
                if (value != "" && !value.StartsWith("http"))
                {
                    UserAccount.m_oooURL = GlobalClass.HTTP_PROTOCOL + UserAccount.m_dominoServer + value;
                }
                else
                {
                    UserAccount.m_oooURL = value;
                }

                string basekey = UserAccount.baseKey;
                string userName = UserAccount.userName;

                string keyname = basekey + userName;
                TraceMsg.info("OOO URL set to " + value);
                Registry.SetValue(keyname, "OOO URL", value);
            }
        }

        // get quota URL
        public static String quotaURL
        {
            // Same resolution as oooURL, using the "quota" link and the "Quota URL" value. A null
            // registry read is also treated as unset.
            get
            {
                string userName = UserAccount.userName;
                if (UserAccount.m_quotaURL == "" || UserAccount.m_quotaURL == "disabled")
                {
                    String basekey = UserAccount.baseKey;
                    String quotaURL = "";

                    quotaURL = (string)Registry.GetValue(basekey + userName, "Quota URL", "");
                    if (quotaURL == null || quotaURL == "")
                    {
                        quotaURL = getLinkForUser("Mail", "quota");
                    }

                    UserAccount.quotaURL = quotaURL;
                }

                return UserAccount.m_quotaURL;
            }
            private set
            {
                // As with oooURL, the error box appears only on the change to "disabled", and that
                // value is not stored.
                if (value.Equals("disabled"))
                {
                    TraceMsg.Error("quotaURL disabled");
                    if (!UserAccount.m_quotaURL.Equals("disabled"))
                    {
                        ThisAddIn.MessageBoxError(ThisAddIn.tr("QuotaDisabledOnMailFile"));
                    }


                    UserAccount.m_quotaURL = value;
                    return;
                }

                if (value != "" && !value.StartsWith("http"))
                {
                    UserAccount.m_quotaURL = GlobalClass.HTTP_PROTOCOL + UserAccount.m_dominoServer + value;
                }
                else
                {
                    UserAccount.m_quotaURL = value;
                }

                string basekey = UserAccount.baseKey;
                string userName = UserAccount.userName;

                string keyname = basekey + userName;
                TraceMsg.info("Quota URL set to " + value);
                Registry.SetValue(keyname, "Quota URL", value);
            }
        }

        /// <summary>
        /// Scans every mailbox the service returns, in order, and gives the href of the first link
        /// whose rel equals linkName. No match, or any request failure, yields "disabled", which
        /// callers store as the service state.
        /// </summary>
        private static String getLinkForUser(string serviceName, string linkName)
        {
            String restFile = getRESTServiceURL(serviceName);

            if (restFile.Equals("disabled"))
            {
                return "disabled";
            }

            String fileUrl = "";

            try
            {
                // get the mailfile url as a string ... this can then be used
                // in subsequent API calls to get the actual data
                DominoMailBoxes list = DominoRestServices.getRestData<DominoMailBoxes>(restFile);

                // loop through the links until we find the requested link
                foreach (DominoMailBoxes.mailbox box in list.mailboxes)
                {
                    foreach (DominoMailBoxes.link link in box.links)
                    {
                        if (link.rel.Equals(linkName))
                        {
                            fileUrl = link.href;
                            return fileUrl;
                        }
                    }
                }
                fileUrl = "disabled";
            }
            catch (Exception e)
            {
                TraceMsg.Error("Unable to find mail box for user " + userName +
                    ". It is likely your profile in not configured correctly");
                fileUrl = "disabled";
            }

            return fileUrl;
        }

        /// <summary>
        /// Asks the server's /api document for the service called serviceName. An enabled service
        /// gives its href, made absolute if relative; for example, server "mail.example" and href
        /// "/api/mail" give HTTP_PROTOCOL + "mail.example/api/mail". A disabled service shows an
        /// error box, and both a disabled and an unlisted service return "disabled".
        /// </summary>
        internal static String getRESTServiceURL(String serviceName, String server = null)
        {
            if (server == null)
            {
                // With no server given, this reads dominoServer, which may itself throw when the
                // account cannot be resolved.
                server = UserAccount.dominoServer;
            }

            String url = GlobalClass.HTTP_PROTOCOL + server + "/api";
            String retVal = "disabled";
            try
            {
                DominoServices services = DominoRestServices.getRestData<DominoServices>(url);

                if (services == null || services.Services == null)
                {
                    TraceMsg.Error("unable to get Rest Server URL");
                    return retVal;
                }

                foreach (DominoServices.service s in services.Services)
                {
                    if (s.name.Equals(serviceName))
                    {
                        if (s.enabled)
                        {
                            retVal = s.href;
                            if (retVal.StartsWith("http"))
                            {
                                break;
                            }

                            retVal = GlobalClass.HTTP_PROTOCOL + server + retVal;
                            break;
                        }
                        else
                        {
                            TraceMsg.Error("Rest service, " + serviceName + ", not enabled");
                            ThisAddIn.MessageBoxError(string.Format(ThisAddIn.tr("RestServiceNotEnabled"), serviceName));
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceMsg.Error(e);
                // Failures whose message mentions "disabled" return that marker. Every other
                // failure becomes ArgumentException "Invalid Password", which callers handle like
                // a rejected login.
                if (e.Message.Contains("disabled"))
                {
                    return "disabled";
                }
                else
                {
                    throw new ArgumentException("Invalid Password", "password get");
                }
            }

            return retVal;
        }
        /// <summary>
        /// Uses the registry value when present. Otherwise it loads the service's link list and
        /// returns the href whose rel equals linkRel, and a missing link or a failed request gives
        /// "disabled". When the service itself is reported disabled, the initial "" falls through
        /// and is returned, so callers try again on their next read.
        /// </summary>
        private static string getServiceURL(String linkRel, String registryKey, String service)
        {
            string basekey = UserAccount.baseKey;
            string userName = UserAccount.userName;

            string serviceURL = "";
            serviceURL = (string)Registry.GetValue(basekey + userName, registryKey, "");
            if (serviceURL == "")
            {
                string restFile = getRESTServiceURL(service);
                //find the service link
                if (restFile != "disabled")
                {
                    try
                    {
                        ServiceLinks l = DominoRestServices.getRestData<ServiceLinks>(restFile);

                        foreach (ServiceLinks.link link in l.links)
                        {
                            if (link.rel.Equals(linkRel))
                            {
                                serviceURL = link.href;
                                return serviceURL;
                            }
                        }

                        throw new Exception("Service link not found: " + linkRel);

                    }
                    catch (Exception e)
                    {
                        TraceMsg.Error(e);
                        return "disabled";
                    }
                }
            }
            else
            {
                return serviceURL;
            }
            return serviceURL;
        }

        public static String freeRoomsURL
        {
            get
            {
                // The FreeBusy service supplies the "freerooms" link; the setter normalizes and
                // stores it.
                if (UserAccount.m_freeRoomsURL == "")
                {
                    string serviceURL = getServiceURL("freerooms", FREEROOMS_URL_REG_KEY, "FreeBusy");
                    freeRoomsURL = serviceURL;
                }
                else if (UserAccount.m_freeRoomsURL.Equals("disabled"))
                {
                    TraceMsg.Error("freeRoomsURL set to disabled");
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("FreeBusyServiceDisabled"));
                }

                return UserAccount.m_freeRoomsURL;
            }
            // "disabled" stays in the field and returns before the registry write. Any other
            // value, including "", is written raw, while the field gets the server prefix when
            // relative.
            private set
            {
                UserAccount.m_freeRoomsURL = value;

                if (value != "")
                {
                    if (value.Equals("disabled"))
                    {
                        return;
                    }

                    if (!UserAccount.m_freeRoomsURL.StartsWith("http"))
                    {
                        UserAccount.m_freeRoomsURL = GlobalClass.HTTP_PROTOCOL + 
                            UserAccount.m_dominoServer + UserAccount.m_freeRoomsURL;
                    }
                }
                string basekey = UserAccount.baseKey;
                string userName = UserAccount.userName;

                string keyname = basekey + userName;
                TraceMsg.info("Free Rooms URL set to " + value);
                Registry.SetValue(keyname, FREEROOMS_URL_REG_KEY, value);
            }
        }

        private static String directoriesURL
        {
            // Resolved from the same FreeBusy service as freeRoomsURL, using its "directories"
            // link.
            get
            {
                if (UserAccount.m_directoriesURL == "")
                {
                    string serviceURL = getServiceURL("directories", DIRECTORIES_URL_REG_KEY, "FreeBusy");
                    directoriesURL = serviceURL;
                }

                return UserAccount.m_directoriesURL;
            }
            // Same rules as the freeRoomsURL setter: "disabled" is cached without storing, and
            // other values are stored raw with the field made absolute.
            set
            {
                UserAccount.m_directoriesURL = value;

                if (value != "")
                {
                    if (value.Equals("disabled"))
                    {
                        TraceMsg.Error("Directories URL set to disabled");
                        return;
                    }

                    if (!UserAccount.m_directoriesURL.StartsWith("http"))
                    {
                        UserAccount.m_directoriesURL = GlobalClass.HTTP_PROTOCOL + 
                            UserAccount.m_dominoServer + UserAccount.m_directoriesURL;
                    }
                }
                string basekey = UserAccount.baseKey;
                string userName = UserAccount.userName;

                string keyname = basekey + userName;
                TraceMsg.info("Directories URL set to " + value);
                Registry.SetValue(keyname, DIRECTORIES_URL_REG_KEY, value);
            }
        }

        public static DominoDirectories directories
        {
            get
            {
                // A successful response is cached until clearUserAccount resets it.
                if (m_directoriesInfo != null)
                {
                    return m_directoriesInfo;
                }

                // A disabled directories service throws with the localized message instead of
                // returning null.
                if (directoriesURL == "disabled")
                {
                    TraceMsg.Error("Directories URL disabled");
                    throw new Exception(ThisAddIn.tr("FreeBusyServiceDisabled"));
                }

                try
                {
                    // On failure the cache stays null, so the next read makes a new request.
                    m_directoriesInfo = DominoRestServices.getRestData<DominoDirectories>(directoriesURL);
                }
                catch (Exception e)
                {
                    TraceMsg.Error(e);
                    m_directoriesInfo = null;
                }

                return m_directoriesInfo;
            }

        }

        /// <summary>
        /// Nulls the cache and writes an empty string to the "Password" value. The getter reads
        /// that value as a byte array, so an empty string counts as no saved password and the user
        /// is prompted on the next read.
        /// </summary>
        public static void ClearPassword()
        {
            if (UserAccount.m_password != null || UserAccount.m_password != "" )
            {
                UserAccount.m_password = null;
                string basekey = UserAccount.baseKey;

                TraceMsg.Verbose("Clearing password");
                Registry.SetValue(basekey + userName, "Password", "");
            }
        }

        /// <summary>
        /// Sends a GET to /api/mail with the given password and treats any JSON response as
        /// success. Every failure becomes an ArgumentException with message "Invalid Password",
        /// "Server not responding" or "Timeout", so callers can branch on the text.
        /// </summary>
        private static bool AuthenticateWithServer(string pw)
        {
            //Get the mail url
            string url = GlobalClass.HTTP_PROTOCOL + dominoServer + "/api/mail";

            // make a REST call using the login
            try
            {
                HttpWebResponse response = null;
                // Cleared before the request, so an attempt that reaches the server no longer
                // counts as a cancelled login.
                UserAccount.loginCancelledByUser = false;
                using (response = DominoRestServices.GetRestResponseFromURL(url, pw, false, "GET"))
                {
                    if (response == null)
                    {
                        throw new ArgumentException("Server not responding", "AuthenticateWithServer");
                    }

                    if (!DominoRestServices.IsJson(response))
                    {
                        throw new ArgumentException("Invalid Password", "AuthenticateWithServer");
                    }
                }
            }
            catch (Exception e)
            {
                TraceMsg.Verbose("Failed to authenticate using " + userName);
                TraceMsg.Error(e);
                // The Contains checks match because ArgumentException.Message starts with the
                // given text and only appends the parameter name. Errors that do not match either
                // text are reported as "Timeout".
                if (e.Message.Contains("Invalid"))
                {
                    throw new ArgumentException("Invalid Password", "AuthenticateWithServer");
                }
                else if (e.Message.Contains("Server not responding"))
                {
                    throw new ArgumentException("Server not responding", "AuthenticateWithServer");
                }
                else
                {
                    throw new ArgumentException("Timeout", "AuthenticateWithServer");
                }
            }
            return true;
        }

        /// <summary>
        /// Only a stored "false", in any letter case, turns saving off; a missing value or any
        /// other text means true.
        /// </summary>
        public static bool GetSavePW()
        {
            bool val = true;
            string basekey = UserAccount.baseKey;
            string userName = UserAccount.userName;

            string savepwstr = (string)Registry.GetValue(basekey + userName, "SavePassword", "");
            if (savepwstr.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                val = false;
            }
            else
            {
                val = true;
            }
            return val;
        }

        public static string password
        {
            get
            {
                // Reading userName first lets an account change null the cached password, so the
                // new account is prompted or read from its own key.
                string userName = UserAccount.userName;
                string pw = null;
                if (UserAccount.m_password == null)
                {
                    Byte[] protectedPw = null;
                    string basekey = UserAccount.baseKey;

                    try
                    {
                        object tmpPW = Registry.GetValue(basekey + userName, "Password", null);
                        // The "as" cast turns a missing value or a string value into null. A
                        // zero-length array is also treated as absent, which sends the getter to
                        // the prompt.
                        protectedPw = tmpPW as Byte[]; 

                        if (protectedPw != null && protectedPw.Length == 0)
                        {
                            protectedPw = null;
                        }
                    }
                    catch (Exception e)
                    {
                        TraceMsg.Error(e);
                    }

                    // unable to get the key from the registry read password from server
                    if (protectedPw == null)
                    {
                        bool authenticated = false;
                        PasswordForm pwform = null;

                        // Repeats the prompt until a password is accepted, disposing the previous
                        // form before each new one.
                        do
                        {
                            if (pwform != null)
                            {
                                pwform.Dispose();
                            }

                            pwform = new PasswordForm();
                            DialogResult result = pwform.ShowDialog();

                            // Cancel sets the cancelled flag and returns null without caching, so
                            // the next read prompts again.
                            if (result == DialogResult.Cancel)
                            {
                                pwform.Dispose();
                                UserAccount.cancelledByUser = true;
                                return null;
                            }
                            // authenticate the password against the server
                            // Access mail URL
                            if (result == DialogResult.OK)
                                pw = pwform.getPW;
                            else
                            {
                                pw = null;
                                throw new ArgumentException("Cancel", "password get");
                            }

                            try
                            {
                                authenticated = AuthenticateWithServer(pw);
                            }
                            catch (Exception e)
                            {
                                TraceMsg.Error(e);
                                // A rejected password shows a message and loops. Other failures,
                                // such as a timeout or an unresponsive server, accept the entered
                                // password and end the loop.
                                if (e.Message.Contains("Invalid"))
                                {
                                    ThisAddIn.MessageBoxInfo(ThisAddIn.tr("InvalidPassword"));
                                }
                                else
                                {
                                    authenticated = true; // just because we've got a timeout doesn't mean password is bad
                                }
                            }
                        } while (!authenticated);

                        UserAccount.cancelledByUser = false;

                        //reset all urls
                        UserAccount.m_directoriesURL = "";
                        UserAccount.m_freeRoomsURL = "";
                        UserAccount.m_oooURL = "";
                        UserAccount.m_trashURL = "";
                        UserAccount.m_freeBusyURL = "";

                        // check to see if the user wants to save the password
                        bool savePW = pwform.getsavePW;
                        pwform.Dispose();
                        if (savePW)
                        {
                            // Saves the bytes returned by DataProtection.Protect, which is the
                            // byte-array form the read path expects. Declining writes
                            // "SavePassword" = "false", which GetSavePW reads.
                            protectedPw = DataProtection.Protect(pw);
                            Registry.SetValue(basekey + userName, "Password", protectedPw);
                        }
                        else
                        {
                            Registry.SetValue(basekey + userName, "SavePassword", "false");
                        }
                    }
                    else
                    {
                        try
                        {
                            // A saved password that cannot be unprotected shows a message and is
                            // cleared. pw stays null, so null is cached and returned, and the next
                            // read prompts.
                            pw = DataProtection.Unprotect(protectedPw);
                            UserAccount.cancelledByUser = false;
                        }
                        catch (Exception e)
                        {
                            TraceMsg.Error(e);
                            TraceMsg.Verbose("Unable to unprotect password. An error occurred.");
                            ThisAddIn.MessageBoxInfo(ThisAddIn.tr("UnableToProtectPw"));
                            //When someone changes there Windows password and still stores the current Domino password
                            //the current Domino password is unable to be decrypted. At this point we need to clear the 
                            //password and wait for the user to reenter there password again.
                            ClearPassword();
                        }
                    }

                    UserAccount.m_password = pw;
                }
                return UserAccount.m_password;
            }
            // Only an empty value has any effect, emptying the cache and the stored "Password"
            // value; any other value is ignored.
            private set
            {
                if (value == "")
                {
                    string pw = UserAccount.password;
                    UserAccount.m_password = value;
                    string basekey = UserAccount.baseKey;
                    Registry.SetValue(basekey + userName, "Password", value);
                }
            }
        }

        /// <summary>
        /// Reading freeBusyURL forces it to be resolved, and its setter then writes Outlook's
        /// free/busy Read URL.
        /// </summary>
        public static void SetFreeBusyURL()
        {
            {
                string l = UserAccount.freeBusyURL;
            }
        }
        // get free busy URL
        public static String freeBusyURL
        {
            get
            {
                string freeBusyURL = null;

                // Resolution runs only while the cache is empty. The server's settings document
                // supplies the free/busy href, taken from the "imasettings" link of the Core
                // service.
                if (UserAccount.m_freeBusyURL == "")
                {
                    String url = getServiceURL("imasettings", IMASETTINGS_URL_REG_KEY, "Core");
                    if (url != "disabled")
                    {
                        if (!url.StartsWith("http"))
                        {
                            url = GlobalClass.HTTP_PROTOCOL + UserAccount.m_dominoServer + url;
                        }

                        try
                        {
                            IMASettings iset = DominoRestServices.getRestData<IMASettings>(url);
                            freeBusyURL = iset.freebusy.href;
                        }
                        catch (Exception e)
                        {
                            TraceMsg.Error(e);
                        }
                    }

                    // When discovery fails, a default busytime URL on the account's server is
                    // used, keeping its %NAME% and %SERVER% placeholders as literal text.
                    if(freeBusyURL == null)
                    {
                        freeBusyURL = GlobalClass.HTTP_PROTOCOL + 
                            UserAccount.dominoServer + "/api/freebusy/busytime?name=%NAME%@%SERVER%&format=icalendar";
                    }

                    UserAccount.freeBusyURL = freeBusyURL;

                }
                else if (UserAccount.m_freeBusyURL.Equals("disabled"))
                {
                    TraceMsg.Error("imasettings Core service not enabled on server.");
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("imasettingsDisabled"));
                }

                return UserAccount.m_freeBusyURL;
            }

            // "disabled" is cached without any registry write. Other values are made absolute
            // against the server and then written, including "", as the "Read URL" under Outlook's
            // Internet Free/Busy calendar options for the current version.
            set
            {
                UserAccount.m_freeBusyURL = value;

                if (value != "")
                {
                    if (value.Equals("disabled"))
                    {
                        return;
                    }

                    if (!UserAccount.m_freeBusyURL.StartsWith("http"))
                    {
                        UserAccount.m_freeBusyURL = "http://" + UserAccount.m_dominoServer + UserAccount.m_freeBusyURL;
                    }
                }

                // store the URL to the free busy ... although it can be queried from the server
                // on each run, we prefer to use a value that can be modified by the user if they
                // so choose
                TraceMsg.info("Setting Free/Busy URL to " + UserAccount.m_freeBusyURL);
                
                string ver = GetOutlookVersion();
                string basekey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\" + ver + "\\Outlook\\Options\\Calendar\\Internet Free/Busy\\";

                Registry.SetValue(basekey, "Read URL", UserAccount.m_freeBusyURL);
            }

        }

        // get password change URL
        public static String pwURL
        {
            get
            {
                string pwURL = null;

                if (UserAccount.m_pwURL == "")
                {
                    // Reads the same settings document as freeBusyURL, this time for its
                    // password-change href, and makes a separate request.
                    String url = getServiceURL("imasettings", IMASETTINGS_URL_REG_KEY, "Core");

                    if (url != "disabled")
                    {
                        if (!url.StartsWith("http"))
                        {
                            url = GlobalClass.HTTP_PROTOCOL + UserAccount.m_dominoServer + url;
                        }

                        try
                        {
                            IMASettings iset = DominoRestServices.getRestData<IMASettings>(url);
                            pwURL = iset.passwordchange.href;
                        }
                        catch (Exception e)
                        {
                            TraceMsg.Error(e);
                        }
                    }

                    // A settings document without a password-change link, or any failure, caches
                    // "disabled" for the rest of the account's session, because only an empty
                    // cache triggers a lookup.
                    if (pwURL == null)
                    {
                        //does not support password change
                        pwURL = "disabled";
                    }


                    UserAccount.pwURL = pwURL;
                }
                return UserAccount.m_pwURL;
            }

            // Makes relative values absolute against the server and leaves "disabled" as is;
            // unlike the other URL setters, nothing is written to the registry.
            set
            {
                UserAccount.m_pwURL = value;

                if (value != "")
                {
                    if (!UserAccount.m_pwURL.Equals("disabled") && !UserAccount.m_pwURL.StartsWith("http"))
                    {
                        UserAccount.m_pwURL = GlobalClass.HTTP_PROTOCOL + UserAccount.m_dominoServer + UserAccount.m_pwURL;
                    }
                }

                TraceMsg.info("Setting Password URL to " + UserAccount.m_pwURL);
                
            }

        }


        // set the registry key for the security setting to allow TNEF
        public static void SetDisableTNEFreg()
        {
            // Writes an integer, which Registry.SetValue stores as REG_DWORD 1, under the current
            // version's Preferences key.
            string ver = GetOutlookVersion();
            string basekey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\" + ver + "\\Outlook\\Preferences";

            TraceMsg.Verbose("setting " + basekey + "\\disableTNEF to 1");
            Registry.SetValue(basekey, "disableTNEF", 1);
        }

        // This code disables the add-in when not set to a specific value which is not set by default
        // The add-in needs to force this setting so the add-in doesn't get shut off.  The way it works
        // is if when announced you don't put anything, it gets shut off
        internal static void SetDontDisableFlag()
        {
            // Writes the assembly's simple name as a DWORD value of 1 under the current version's
            // DoNotDisableAddinList key.
            string ver = GetOutlookVersion();

            string basekey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\" + ver +
               "\\Outlook\\Resiliency\\DoNotDisableAddinList";

            string assyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            assyName = assyName.Substring(0, assyName.IndexOf(","));
            TraceMsg.Verbose("setting " + basekey + "\\" + assyName + " to 1");
            Registry.SetValue(basekey, assyName, 1);
        }

        //sets the HTML Copy As Table setting to 1 so the basic editor uses tables and not divs
        internal static void SetCopyAsTableHTMLSettingFlag()
        {
            // Stores "1" as a string value under configSettingsKey, unlike the DWORD flags written
            // above.
            string basekey = configSettingsKey;
            TraceMsg.Verbose("setting " + basekey + "\\CopyAsTableHTMLSetting to 1");
            Registry.SetValue(basekey, "CopyAsTableHTMLSetting", "1");
        }
 
        internal static void SetUseNotesForBrowserPluginForwardFlag()
        {
            // Same pattern as SetCopyAsTableHTMLSettingFlag: the string "1" under
            // configSettingsKey.
            string basekey = configSettingsKey;
            TraceMsg.Verbose("setting " + basekey + "\\UseNotesForBrowserPluginForward to 1");
            Registry.SetValue(basekey, "UseNotesForBrowserPluginForward", "1");
        }

        /// <summary>
        /// Logs the root folder names once, then logs their item counts in the same order every
        /// waitTime seconds; for example, 30 sleeps 30000 ms. The loop never returns, so this must
        /// run on its own thread.
        /// </summary>
        internal static void TrackFolderInfo(Int32 waitTime)
        {
            StringBuilder sb = new StringBuilder();

            Outlook.MAPIFolder folders = ThisAddIn.GetApplication.ActiveExplorer().Session.DefaultStore.GetRootFolder();

            foreach (Outlook.MAPIFolder f in folders.Folders)
            {
                sb.Append(f.Name + ",");
            }

            TraceMsg.Warning(sb.ToString());

            sb.Clear();

            while (true)
            {
                foreach (Outlook.MAPIFolder f in folders.Folders)
                {
                    sb.Append(f.Items.Count + ",");
                }

                TraceMsg.Warning(sb.ToString());
                sb.Clear();

                Thread.Sleep(waitTime * 1000);
            }
        }

        /// <summary>
        /// Reads the DWORD "FolderTracking" from configSettingsKey. A positive value starts
        /// TrackFolderInfo with that many seconds between logs; zero or a missing value starts
        /// nothing.
        /// </summary>
        public static void enableFolderTracking()
        {
            String basekey = configSettingsKey;
            // Registry.GetValue returns null when the key itself does not exist, and the ?? 0
            // covers that case; the default argument covers a missing value.
            int folderTracking = (int)(Registry.GetValue(basekey, "FolderTracking", 0) ?? 0);

            if (folderTracking > 0)
            {
                // A background thread does not keep the process alive, so the endless tracking
                // loop stops when Outlook exits.
                new System.Threading.Thread(delegate ()
                {
                    TrackFolderInfo(folderTracking);
                }) { IsBackground = true }.Start();
            }


        }
    }
}
