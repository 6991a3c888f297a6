/*
 * Adds another person's mailbox to the current Outlook profile as an extra Exchange ActiveSync
 * account. The user picks a name through Outlook's select-names dialog. OK then checks that the
 * chosen account is not the user's own, asks a REST endpoint whether the current user has delegate
 * access, and only on success looks up the delegator's email address. That address fills the
 * placeholders of a PRF template, which is written to the temp folder. Failures along the way end
 * in a localized error box, with HTTP errors sorted by status code in handleWebException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace DominoAddin
{
    public partial class DelegateAccessAnothersAccountForm : Form
    {
        /// <summary>
        /// Placeholder tokens that setupAdditionalAccountForProfile swaps for real values with
        /// string.Replace. They must be declared above prftemplate: static initializers run in
        /// textual order, and if they ran later these fields would still be null and would add
        /// nothing to the template, leaving no tokens to replace.
        /// </summary>
        static string VAR_PROF_NAME = "ADDINDELEGATE_my_profile_name";
        /// <summary>
        /// Holds the same text as VAR_DELEGATOR_ADDR, so the first Replace with delegatorEmail
        /// fills both the AccountName and the EmailAddress lines at once.
        /// </summary>
        static string VAR_ACCNT_NAME = "ADDINDELEGATE_delegator_email_address";
        static string VAR_EASSERVER  = "ADDINDELEGATE_user_server_dn";
        static string VAR_EAS_USER_NAME  = "ADDINDELEGATE_user_email_address";
        /// <summary>
        /// By the time this token is replaced, the VAR_ACCNT_NAME replacement has already consumed
        /// every occurrence, so that Replace matches nothing; both lines still end up holding
        /// delegatorEmail.
        /// </summary>
        static string VAR_DELEGATOR_ADDR  = "ADDINDELEGATE_delegator_email_address";
        static string VAR_DISP_NAME  = "ADDINDELEGATE_delegator_disp_name";

        /// <summary>
        /// INI-style profile text in which lines starting with ";" are comments. Account1 under
        /// [Internet Account List] names the [Exchange_ActiveSync] section at the end, which gives
        /// the account type and property mappings used by the Account1 block. Only the six
        /// ADDINDELEGATE_ tokens change at run time; every other line is written out as it stands.
        /// </summary>
        static string prftemplate =
            ";Automatically generated PRF file from the Microsoft Office Customization and Installation Wizard\n\n" +
            ";Modified for use with Exchange ActiveSync accounts\n\n" +
            "; NOTE: Be sure to review Sections 1, 4, and 5 before using this profile\n" +
            "; NOTE: Using a relative path to the PRF file for the following command does not work!\n" +
            "; NOTE: \n\n" +
            "; USAGE: outlook.exe /importprf <full_path to prf file>\n\n" +
            "; **************************************************************\n" +
            "; Section 1 - Profile Defaults\n" +
            "; **************************************************************\n\n" +
            "[General]\n" +
            "Custom=1\n" +
            "ProfileName=" + VAR_PROF_NAME + "\n" +
			"DefaultProfile=no\n" +
			"BackupProfile=no\n\n" +

			"; To add accounts to the default profile, remove the ProfileName\n" +
			"; field above and change the OverwriteProfile below to Append.\n" +
			"; Yes will completely overwrite the name and No will create a\n" +
			"; backup and then a new profile.\n\n" +

			"; Be sure that when you append an account, the account name is different\n" +
			"; than the account already in the profile (using the email address as you are\n" +
			"; is a great idea for this.\n\n" +

			"OverwriteProfile=Append\n" +
			"; ModifyDefaultProfileIfPresent=true\n\n" +

			"; **************************************************************\n" +
			"; Section 2 - Services in Profile\n" +
			"; **************************************************************\n\n" +

			"[Service List]\n" +
			"; This example shows LDAP - comment the next line out to remove LDAP\n" +
			"; Also, for completeness - remove the settings in Section 4\n" +
			"; Service1=LDAP Directory\n\n" +

			";***************************************************************\n" +
			"; Section 3 - List of internet accounts\n" +
			";***************************************************************\n\n" +

			"[Internet Account List]\n" +
			"Account1=Exchange_ActiveSync\n\n" +

			";***************************************************************\n" +
			"; Section 4 - Default values for each service.\n" +
			";***************************************************************\n\n" +

			"; TODO: Below values should probably be removed if this is to be\n" +
			";       sent to customers.\n\n" +

			"; [Service1]\n" +
			"; UniqueService=No\n" +
			"; ServerName=directory.example\n" +
			"; DisplayName=Directory\n" +
			"; ConnectionPort=389\n" +
			"; UseSSL=false\n" +
			"; UseSPA=false\n" +
			"; EnableBrowsing=false\n" +
			"; UserName=\n" +
			"; SearchBase=\n" +
			"; DefaultSearch=1\n" +
			"; SearchTimeout=60\n" +
			"; MaxEntriesReturned=100\n" +
			"; CheckNames=\n\n" +

			";***************************************************************\n" +
			"; Section 5 - Values for each internet account.\n" +
			";***************************************************************\n\n" +
			"[" + "Account1]\n" +
			"UniqueService=No\n" +
			"AccountName=" + VAR_ACCNT_NAME + "\n" +
			"EASServer=" + VAR_EASSERVER + "\n" +
            "; EASServer_dn" + "/traveler/delegate/" + "<Base64 delegator ID> \n" +
			"EASUserName=" + VAR_EAS_USER_NAME + "\n" +
            "EmailAddress=" + VAR_DELEGATOR_ADDR + "\n" +
            "DisplayName=" + VAR_DISP_NAME + "\n\n" +

			"; The following two items can be left blank - those above should not\n" +
			"ReplyEMailAddress=\n" +
			"RootFolder=\n\n" +

			"ServerTimeOut=60\n\n" +
			"; Only change the following if you have more accounts\n" +
			"; in this PRF and want one of those to be default\n" +
			"DefaultAccount=false\n\n" +

			";***************************************************************\n" +
			"; Section 6 - Mapping for profile properties\n" +
			";***************************************************************\n\n" +

			"[Microsoft Exchange Server]\n" +
			"ServiceName=MSEMS\n" +
			"MDBGUID=5494A1C0297F101BA58708002B2A2517\n" +
			"MailboxName=PT_STRING8,0x6607\n" +
			"HomeServer=PT_STRING8,0x6608\n" +
			"OfflineAddressBookPath=PT_STRING8,0x660E\n" +
			"OfflineFolderPathAndFilename=PT_STRING8,0x6610\n\n" +

			"[Exchange Global Section]\n" +
			"SectionGUID=13dbb0c8aa05101a9bb000aa002fc45a\n" +
			"MailboxName=PT_STRING8,0x6607\n" +
			"HomeServer=PT_STRING8,0x6608\n" +
			"ConfigFlags=PT_LONG,0x6601\n" +
			"RPCoverHTTPflags=PT_LONG,0x6623\n" +
			"RPCProxyServer=PT_UNICODE,0x6622\n" +
			"RPCProxyPrincipalName=PT_UNICODE,0x6625\n" +
			"RPCProxyAuthScheme=PT_LONG,0x6627\n" +
			"AccountName=PT_UNICODE,0x6620\n\n" +

			"[Microsoft Mail]\n" +
			"ServiceName=MSFS\n" +
			"ServerPath=PT_STRING8,0x6600\n" +
			"Mailbox=PT_STRING8,0x6601\n" +
			"Password=PT_STRING8,0x67f0\n" +
			"RememberPassword=PT_BOOLEAN,0x6606\n" +
			"ConnectionType=PT_LONG,0x6603\n" +
			"UseSessionLog=PT_BOOLEAN,0x6604\n" +
			"SessionLogPath=PT_STRING8,0x6605\n" +
			"EnableUpload=PT_BOOLEAN,0x6620\n" +
			"EnableDownload=PT_BOOLEAN,0x6621\n" +
			"UploadMask=PT_LONG,0x6622\n" +
			"NetBiosNotification=PT_BOOLEAN,0x6623\n" +
			"NewMailPollInterval=PT_STRING8,0x6624\n" +
			"DisplayGalOnly=PT_BOOLEAN,0x6625\n" +
			"UseHeadersOnLAN=PT_BOOLEAN,0x6630\n" +
			"UseLocalAdressBookOnLAN=PT_BOOLEAN,0x6631\n" +
			"UseExternalToHelpDeliverOnLAN=PT_BOOLEAN,0x6632\n" +
			"UseHeadersOnRAS=PT_BOOLEAN,0x6640\n" +
			"UseLocalAdressBookOnRAS=PT_BOOLEAN,0x6641\n" +
			"UseExternalToHelpDeliverOnRAS=PT_BOOLEAN,0x6639\n" +
			"ConnectOnStartup=PT_BOOLEAN,0x6642\n" +
			"DisconnectAfterRetrieveHeaders=PT_BOOLEAN,0x6643\n" +
			"DisconnectAfterRetrieveMail=PT_BOOLEAN,0x6644\n" +
			"DisconnectOnExit=PT_BOOLEAN,0x6645\n" +
			"DefaultDialupConnectionName=PT_STRING8,0x6646\n" +
			"DialupRetryCount=PT_STRING8,0x6648\n" +
			"DialupRetryDelay=PT_STRING8,0x6649\n\n" +

			"[Personal Folders]\n" +
			"ServiceName=MSPST MS\n" +
			"Name=PT_STRING8,0x3001\n" +
			"PathAndFilenameToPersonalFolders=PT_STRING8,0x6700 \n" +
			"RememberPassword=PT_BOOLEAN,0x6701\n" +
			"EncryptionType=PT_LONG,0x6702\n" +
			"Password=PT_STRING8,0x6703\n\n" +

			"[Unicode Personal Folders]\n" +
			"ServiceName=MSUPST MS\n" +
			"Name=PT_UNICODE,0x3001\n" +
			"PathAndFilenameToPersonalFolders=PT_STRING8,0x6700 \n" +
			"RememberPassword=PT_BOOLEAN,0x6701\n" +
			"EncryptionType=PT_LONG,0x6702\n" +
			"Password=PT_STRING8,0x6703\n\n" +

			"[Outlook Address Book]\n" +
			"ServiceName=CONTAB\n\n" +

			"[LDAP Directory]\n" +
			"ServiceName=EMABLT\n" +
			"ServerName=PT_STRING8,0x6600\n" +
			"UserName=PT_STRING8,0x6602\n" +
			"UseSSL=PT_BOOLEAN,0x6613\n" +
			"UseSPA=PT_BOOLEAN,0x6615\n" +
			"EnableBrowsing=PT_BOOLEAN,0x6622\n" +
			"DisplayName=PT_STRING8,0x3001\n" +
			"ConnectionPort=PT_STRING8,0x6601\n" +
			"SearchTimeout=PT_STRING8,0x6607\n" +
			"MaxEntriesReturned=PT_STRING8,0x6608\n" +
			"SearchBase=PT_STRING8,0x6603\n" +
			"CheckNames=PT_STRING8,0x6624\n" +
			"DefaultSearch=PT_LONG,0x6623\n\n" +

			"[Microsoft Outlook Client]\n" +
			"SectionGUID=0a0d020000000000c000000000000046\n" +
			"FormDirectoryPage=PT_STRING8,0x0270\n" +
			"WebServicesLocation=PT_STRING8,0x0271\n" +
			"ComposeWithWebServices=PT_BOOLEAN,0x0272\n" +
			"PromptWhenUsingWebServices=PT_BOOLEAN,0x0273\n" +
			"OpenWithWebServices=PT_BOOLEAN,0x0274\n" +
			"CachedExchangeMode=PT_LONG,0x041f\n" +
			"CachedExchangeSlowDetect=PT_BOOLEAN,0x0420\n\n" +

			"[Personal Address Book]\n" +
			"ServiceName=MSPST AB\n" +
			"NameOfPAB=PT_STRING8,0x001e3001\n" +
			"PathAndFilename=PT_STRING8,0x001e6600\n" +
			"ShowNamesBy=PT_LONG,0x00036601\n\n" +

			"; ************************************************************************\n" +
			"; Section 7 - Mapping for internet account properties.  DO NOT MODIFY.\n" +
			"; ************************************************************************\n\n" +

			"[I_Mail]\n" +
			"AccountType=POP3\n" +
			";--- POP3 Account Settings ---\n" +
			"AccountName=PT_UNICODE,0x0002\n" +
			"DisplayName=PT_UNICODE,0x000B\n" +
			"EmailAddress=PT_UNICODE,0x000C\n" +
			";--- POP3 Account Settings ---\n" +
			"POP3Server=PT_UNICODE,0x0100\n" +
			"POP3UserName=PT_UNICODE,0x0101\n" +
			"POP3UseSPA=PT_LONG,0x0108\n" +
			"Organization=PT_UNICODE,0x0107\n" +
			"ReplyEmailAddress=PT_UNICODE,0x0103\n" +
			"POP3Port=PT_LONG,0x0104\n" +
			"POP3UseSSL=PT_LONG,0x0105\n" +
			"; --- SMTP Account Settings ---\n" +
			"SMTPServer=PT_UNICODE,0x0200\n" +
			"SMTPUseAuth=PT_LONG,0x0203\n" +
			"SMTPAuthMethod=PT_LONG,0x0208\n" +
			"SMTPUserName=PT_UNICODE,0x0204\n" +
			"SMTPUseSPA=PT_LONG,0x0207\n" +
			"ConnectionType=PT_LONG,0x000F\n" +
			"ConnectionOID=PT_UNICODE,0x0010\n" +
			"SMTPPort=PT_LONG,0x0201\n" +
			"SMTPSecureConnection=PT_LONG,0x020A\n" +
			"ServerTimeOut=PT_LONG,0x0209\n" +
			"LeaveOnServer=PT_LONG,0x1000\n\n" +

			"[IMAP_I_Mail]\n" +
			"AccountType=IMAP\n" +
			";--- IMAP Account Settings ---\n" +
			"AccountName=PT_UNICODE,0x0002\n" +
			"DisplayName=PT_UNICODE,0x000B\n" +
			"EmailAddress=PT_UNICODE,0x000C\n" +
			";--- IMAP Account Settings ---\n" +
			"IMAPServer=PT_UNICODE,0x0100\n" +
			"IMAPUserName=PT_UNICODE,0x0101\n" +
			"IMAPUseSPA=PT_LONG,0x0108\n" +
			"Organization=PT_UNICODE,0x0107\n" +
			"ReplyEmailAddress=PT_UNICODE,0x0103\n" +
			"IMAPPort=PT_LONG,0x0104\n" +
			"IMAPUseSSL=PT_LONG,0x0105\n" +
			"; --- SMTP Account Settings ---\n" +
			"SMTPServer=PT_UNICODE,0x0200\n" +
			"SMTPUseAuth=PT_LONG,0x0203\n" +
			"SMTPAuthMethod=PT_LONG,0x0208\n" +
			"SMTPUserName=PT_UNICODE,0x0204\n" +
			"SMTPUseSPA=PT_LONG,0x0207\n" +
			"ConnectionType=PT_LONG,0x000F\n" +
			"ConnectionOID=PT_UNICODE,0x0010\n" +
			"SMTPPort=PT_LONG,0x0201\n" +
			"SMTPSecureConnection=PT_LONG,0x020A\n" +
			"ServerTimeOut=PT_LONG,0x0209\n" +
			"CheckNewImap=PT_LONG,0x1100\n" +
			"RootFolder=PT_UNICODE,0x1101\n" +
			"Account=PT_UNICODE,0x0002\n" +
			"HttpServer=PT_UNICODE,0x0100\n" +
			"UserName=PT_UNICODE,0x0101\n" +
			"Organization=PT_UNICODE,0x0107\n" +
			"UseSPA=PT_LONG,0x0108\n" +
			"TimeOut=PT_LONG,0x0209\n" +
			"Reply=PT_UNICODE,0x0103\n" +
			"EmailAddress=PT_UNICODE,0x000C\n" +
			"FullName=PT_UNICODE,0x000B\n" +
			"Connection Type=PT_LONG,0x000F\n" +
			"ConnectOID=PT_UNICODE,0x0010\n\n\n" +

			"; The I_MAIL settings above are for POP and IMAP\n" +
			"; These could be removed, but are left for flexibility\n" +
			"; (in case you should want to manually add a POP or IMAP account)\n\n\n" +

			";****************************************************\n" +
			";                                                   *\n" +
			";       Custom type based on above settings         *\n" +
			";                                                   *\n" +
			";****************************************************\n\n" +

			"[Exchange_ActiveSync]\n" +
			"AccountType=EAS\n" +
			"AccountName=PT_UNICODE,0x0002\n" +
			"DisplayName=PT_UNICODE,0x000B\n" +
			"EmailAddress=PT_UNICODE,0x000C\n\n" +
			"EASServer=PT_UNICODE,0x0100\n" +
			"EASUserName=PT_UNICODE,0x0101\n";

        public DelegateAccessAnothersAccountForm()
        {
            // Must run first so the text boxes and buttons exist before they are touched below.
            InitializeComponent();
            // When this changes the text, TextChanged fires and isValidInput disables OK, because
            // the user-name box is still empty.
            textBoxMailServer.Text = UserAccount.dominoServer;
            ThisAddIn.setupDialogBox(this);
            // The user name can then only be filled by the select-names link, so the box always
            // holds an address that Outlook resolved.
            textBoxUserName.ReadOnly = true;
        }

        private void linkLabelSelectName_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Configured for a single recipient in one "To" selector, and ForceResolution is off,
            // so resolution is done explicitly below after the dialog returns.
            Microsoft.Office.Interop.Outlook.SelectNamesDialog selectNamesDialog =
                ThisAddIn.GetApplication.Session.GetSelectNamesDialog();
            selectNamesDialog.Caption = ThisAddIn.tr("DelegationAddUsers");
            selectNamesDialog.NumberOfRecipientSelectors = Microsoft.Office.Interop.Outlook.OlRecipientSelectors.olShowTo;
            selectNamesDialog.ToLabel = ThisAddIn.tr("DelegationAddUsersButton");
            selectNamesDialog.ForceResolution = false;
            selectNamesDialog.AllowMultipleSelection = false;

            selectNamesDialog.Display();

            // If the dialog is cancelled or nothing is chosen, Count is 0 and the box keeps its
            // previous text.
            Microsoft.Office.Interop.Outlook.Recipients recipients = selectNamesDialog.Recipients;

            int nCount = recipients.Count;
            if (nCount > 0)
            {
                // Outlook collections are 1-based, so index 1 is the only selected recipient.
                Microsoft.Office.Interop.Outlook.Recipient r = recipients[1];
                r.Resolve();
                if (!r.Resolved)
                {
                    // On failure the box is left unchanged and the error names the text the user
                    // entered.
                    showResolveError(r.Name);
                } else
                {
                    // Writing the address raises TextChanged, which re-enables OK once the server
                    // box is also non-empty.
                    textBoxUserName.Text = r.Address;
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds the message shown after setup. This is only called when the access check reported
        /// something other than "nothing", so any value besides "calendar" is worded as mail,
        /// calendar and contacts. The access level is put into words by
        /// DelegationForm.DelegateInfoToAccessString.
        /// </summary>
        private string getDelegateSuccessInfo(DelegateInfo.DelegateAccess di)
        {
            string accessWhat = null;
            if (di.what.Equals("calendar"))
            {
                accessWhat = ThisAddIn.tr("CalendarAndContacts");
            }
            else
            {
                accessWhat = ThisAddIn.tr("MailCalendarAndContacts");
            }
            string howAccess = DelegationForm.DelegateInfoToAccessString(di);
            // The localized format takes three arguments in this order: the selected user, the
            // scope text, and the access wording.
            string textDelegateSuccess = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                ThisAddIn.tr("DelegationSucceeded"), textBoxUserName.Text, accessWhat, howAccess);
            return textDelegateSuccess;
        }

        private static void showUnauthorizedError(string username)
        {
            string textError = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                ThisAddIn.tr("DelgationUnauthorized"), username);
            ThisAddIn.MessageBoxError(textError);
        }

        private static void showForbiddenError(string username)
        {
            string textError = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                ThisAddIn.tr("DelegationForbidden"), username);
            ThisAddIn.MessageBoxError(textError);
        }

        internal static void showNotFoundError(string username, string server)
        {
            string textError = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                ThisAddIn.tr("DelegationNotFound"), username, server);
            ThisAddIn.MessageBoxError(textError);
        }

        internal static void showResolveError(string username)
        {
            string textError = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                ThisAddIn.tr("ResolveError"), username);
            ThisAddIn.MessageBoxError(textError);
        }

        /// <summary>
        /// Used when no HTTP status can be mapped, so the full exception text is shown to the user.
        /// </summary>
        private static void showGenericProtocolError(System.Net.WebException we, string username)
        {
            string textError = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                ThisAddIn.tr("DelegationSetupFailed"), username, we.ToString());
            ThisAddIn.MessageBoxError(textError);
        }

        /// <summary>
        /// Always the same fixed name in the user's temp folder, so each run overwrites the
        /// previous file, and other code can find the file through this method.
        /// </summary>
        internal static string getPRFFilePathName()
        {
            string tempPath = System.IO.Path.GetTempPath();
            string
            prffileFullPath = System.IO.Path.Combine(tempPath, "BrimeRixinDelegate.PRF");
            return prffileFullPath;
        }

        static string getDelegateMailUrl(string server, string delegatorEmail)
        {
            StringBuilder ssb = new StringBuilder();
            ssb.Append(server);
            ssb.Append("/traveler/delegate/");
            System.Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(delegatorEmail);
            ssb.Append(System.Convert.ToBase64String(bytes));
            return ssb.ToString();
        }


        /// <summary>
        /// The order matters: the address lookup can abort before any file is written, and the
        /// info, reminder and restart steps run only after the file was written successfully.
        /// </summary>
        private void setupAdditionalAccountForProfile(string server, string delegatorName, string info)
        {
            string prfFile = prftemplate.Replace(VAR_PROF_NAME, UserAccount.getCurrentProfileName());
            // The returned address drives AccountName, EmailAddress and the Base64 segment of the
            // EAS server URL.
            string delegatorEmail = getEmailAddress(server, delegatorName);
            // An empty result means the lookup failed or found no mailbox; "disabled" means the
            // REST mail service is switched off for the server. Both are reported as not found.
            if (delegatorEmail.Trim().Length == 0 || delegatorEmail.Equals("disabled"))
            {
                showNotFoundError(textBoxUserName.Text, textBoxMailServer.Text);
                return;
            }
            prfFile = prfFile.Replace(VAR_ACCNT_NAME, delegatorEmail);

            
            // Turns the delegator's address into the per-delegator ActiveSync path that the
            // template's EASServer line points at.
            string delegationEASServer = getDelegateMailUrl(server, delegatorEmail);
            prfFile = prfFile.Replace(VAR_EASSERVER, delegationEASServer);

            // The current user's own address goes into EASUserName, so the account signs in as the
            // delegate while showing the delegator's address.
            string currentUserEmailAddress = ThisAddIn.GetApplication.ActiveExplorer().Session.CurrentUser.Address;
            prfFile = prfFile.Replace(VAR_EAS_USER_NAME, currentUserEmailAddress);
            prfFile = prfFile.Replace(VAR_DELEGATOR_ADDR, delegatorEmail);
            // delegatorName is the user-name box text passed in by buttonOK_Click, which holds the
            // address chosen in the picker.
            prfFile = prfFile.Replace(VAR_DISP_NAME, delegatorName);

            try
            {
                // A leftover file from an earlier run is removed first, and this is logged so
                // stale files can be noticed.
                if (System.IO.File.Exists(getPRFFilePathName()))
                {
                    TraceMsg.Error("Deleting existing PRF file. This may be an error.");
                    System.IO.File.Delete(getPRFFilePathName());
                }
                File.WriteAllText(getPRFFilePathName(), prfFile);
            }
            catch(Exception e)
            {
                // Any IO or permission failure stops the setup, so no success message is shown and
                // no restart is requested.
                TraceMsg.Error("Setting up new account for delegate: PRF file creation: " + e.ToString());
                string textError = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    ThisAddIn.tr("DelgationPRFFileCreationFailed"), getPRFFilePathName());
                ThisAddIn.MessageBoxError(textError);
                return;
            }
            ThisAddIn.MessageBoxInfo(info);

            // Delegates listed hidden in accounts.  Autorestart not so effective - not everyone
            // will get it.  Adding this reminder.
            ThisAddIn.MessageBoxInfo(ThisAddIn.tr("ShutdownReminder"));

            // Requested only after the PRF file exists on disk.
            ThisAddIn.markForAutoRestart();
        }

        /// <summary>
        /// Returns the mailbox owner's email, or "disabled" when the REST service URL reports that,
        /// or "" when the request or parsing fails. Callers must check for both of these values.
        /// </summary>
        private static string getEmailAddress(string server,string username)
        {
            string url = UserAccount.getRESTServiceURL("Mail", server);

            if (url.Equals("disabled"))
            {
                return "disabled";
            }

            // The owner name must be URL-encoded.
            url += "?owner=" +
                   System.Web.HttpUtility.UrlEncode(username).Replace("+", "%20");

            try
            {
                var mailBoxes = DominoRestServices.getRestData<DominoMailBoxes>(url);
                // Takes the first mailbox only; an empty list throws and falls into the catch
                // below, which returns "".
                return mailBoxes.mailboxes[0].owner.email;
            }
            catch (Exception)
            {
                TraceMsg.Error("Unable to get email address for " + username);
            }
            return "";
        }

        /// <summary>
        /// Writes the error body of a failed HTTP call to the trace log. It does nothing when the
        /// exception carries no HTTP response, for example on a connection failure.
        /// </summary>
        internal static void logExceptionResponse(WebException we)
        {
            System.Net.HttpWebResponse response = we.Response as System.Net.HttpWebResponse;
            if (response == null)
            {
                return;
            }
            using (System.IO.Stream stream = response.GetResponseStream())
            {
                var reader = new System.IO.StreamReader(stream, Encoding.UTF8);
                string tempBody = reader.ReadToEnd();
                TraceMsg.Error("Server response associated with the WebException is: " + tempBody);
            }
        }

        /// <summary>
        /// Maps an HTTP failure to a message box: 401 gives unauthorized, 403 forbidden, 404 or 400
        /// not found, and any other status or a missing response gives the generic error with the
        /// exception text.
        /// </summary>
        internal static void handleWebException(WebException we, string userName, string server)
        {
            logExceptionResponse(we);
            System.Net.HttpWebResponse response = we.Response as System.Net.HttpWebResponse;
            if (response == null)
            {
                showGenericProtocolError(we, userName);
                return;
            }
            HttpStatusCode sc = response.StatusCode;

            if (sc.Equals(System.Net.HttpStatusCode.Unauthorized))
            {
                // User is not allowed to access that mailbox.
                showUnauthorizedError(userName);
                return;
            }
            else if (sc.Equals(System.Net.HttpStatusCode.Forbidden))
            {
                showForbiddenError(userName);
                return;
            }
            else if (sc.Equals(HttpStatusCode.NotFound) ||
                     sc.Equals(HttpStatusCode.BadRequest))
            {
                // Resource was not found on the server, user was not found.
                showNotFoundError(userName, server);
                return;
            }
            // All others, report HTTP protocol statuses
            showGenericProtocolError(we, userName);
        }

        /// <summary>
        /// Asks the access-verification endpoint what the current user may do for the selected
        /// account. It returns true only on HTTP 200 with an access level other than "nothing", and
        /// then also fills accessLevelInfo with the success text. Every failure path shows its own
        /// error here, so callers only need the boolean.
        /// </summary>
        bool isAccessibleToCurrentUser(out string accessLevelInfo)
        {
            string restURL = DominoRestServices.getAccessVerificationUrl(textBoxUserName.Text);
            // Set before the request, so the out value is defined on every path, including
            // exceptions.
            accessLevelInfo = "";

            bool bMayAccess = false;
            try
            {
                using (var response = DominoRestServices.GetRestResponseFromURL(restURL, null, false, "GET"))
                {
                    if (response != null)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            DelegateInfo.DelegateAccess delegateInfo =
                                DominoRestServices.Deserialize<DelegateInfo.DelegateAccess>(response);
                            if (!delegateInfo.what.Equals("nothing"))
                            {
                                bMayAccess = true;
                                accessLevelInfo = getDelegateSuccessInfo(delegateInfo);
                            }
                        }
                        // Covers both a non-200 status that did not throw and a reply of
                        // "nothing". A null response shows no message and simply returns false.
                        if (!bMayAccess)
                        {
                            showUnauthorizedError(textBoxUserName.Text);
                        }
                    }
                }
            }
            catch (WebException we)
            {
                TraceMsg.Error("Setting up delegate: Exception caught: " + we.ToString());
                handleWebException(we, textBoxUserName.Text, textBoxMailServer.Text);
            }
            catch (Exception e)
            {
                TraceMsg.Error("Access another's account: access test returns " + e.ToString());
                // Non-HTTP failures, such as deserialization errors, are reported as lack of
                // access.
                showUnauthorizedError(textBoxUserName.Text);
            }
            return bMayAccess;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Don't allow access to same user's account.
            try
            {
                // Compares the entered server and user with the signed-in account. If the
                // comparison throws, the handler returns without a message and without closing the
                // form.
                if (UserAccount.isSameUser(textBoxMailServer.Text, textBoxUserName.Text,
                    UserAccount.dominoServer, UserAccount.userName))
                {
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("DelegationAccessOwn"));
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            // Information to display once setup is successful
            string userSetupInfo = null;
            // Shows its own error on failure, so only the success path needs handling here.
            bool bMayAccess = isAccessibleToCurrentUser(out userSetupInfo);

            if (bMayAccess)
            {
                // Create the PRF file and alert that Outlook will restart.
                setupAdditionalAccountForProfile(textBoxMailServer.Text, textBoxUserName.Text,
                    userSetupInfo);
            }
            // Reached whether or not setup succeeded; errors have already been shown by then.
            Close();
        }

        /// <summary>
        /// OK is allowed only when both boxes contain something other than whitespace; the text is
        /// not checked any further here.
        /// </summary>
        bool isValidInput()
        {
            string userName = textBoxUserName.Text;
            string serverName = textBoxMailServer.Text;
            if (userName.Trim().Length == 0 || serverName.Trim().Length == 0)
            {
                return false;

            }
            return true;
        }

        private void textBoxUserName_TextChanged(object sender, EventArgs e)
        {
            // The user name and server handlers share this check, so the OK button reflects the
            // latest state of both boxes.
            buttonOK.Enabled = isValidInput();
        }


        private void textBoxMailServer_TextChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = isValidInput();
        }

    }
}
