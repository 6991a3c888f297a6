/*
 * Acts as the Outlook ribbon callback object for the add-in. GetCustomUI picks an embedded XML
 * layout for each ribbon ID and fills its ${name} placeholders with translated text, and most
 * public methods are getters or click handlers that take an IRibbonControl. Ribbon_Load stores the
 * IRibbonUI handle, and later handlers use it to invalidate controls so that Outlook calls their
 * getters again after shared state changes. Getters read state held in UserAccount and
 * GlobalClass: the login flag, out-of-office settings, quota data and trash count. Click handlers
 * show dialogs, make REST calls through DominoRestServices and write the results back there. The
 * trash cleanup is the only threaded path: deletions run on a background task that posts progress
 * to the UI thread, and a lock-guarded form field keeps one cleanup at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows.Forms;


using Microsoft.Office.Interop.Outlook;
using DominoAddin.Properties;
using Microsoft.CSharp.RuntimeBinder;
using MessageBox = System.Windows.Forms.MessageBox;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using Microsoft.Office.Core;
using Microsoft.Win32;

namespace DominoAddin
{
    /// <summary>
    /// Implements IRibbonExtensibility so Outlook can ask for the custom XML and call back into the
    /// public methods. ComVisible is needed because Office calls ribbon callbacks through COM.
    /// </summary>
    [ComVisible(true)]
    public class SharedRibbon : Microsoft.Office.Core.IRibbonExtensibility
    {
        /// <summary>
        /// Handle received in Ribbon_Load, exposed as ribbonInstance. It stays null until Outlook
        /// has loaded the ribbon, so every InvalidateControl call depends on that load having
        /// happened.
        /// </summary>
        private IRibbonUI ribbon;
        private Application olApplication;
        /// <summary>
        /// Progress dialog of the trash cleanup now running. It is non-null from the start of
        /// EmptyTrash until the task posts Finished, and both EmptyTrash and
        /// MailCleanupButtonClicked use it as the in-progress marker.
        /// </summary>
        private MailCleanupProgressForm mcpf = null;
        /// <summary>
        /// Lock object for every test and write of mcpf, since the field is cleared from posted
        /// callbacks and error paths while ribbon clicks test it.
        /// </summary>
        private Object mcpfMutex = new Object();

        public SharedRibbon(Application outlookApplication)
        {
            olApplication = outlookApplication;
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// Outlook calls this once per ribbon type. It returns an empty string, meaning no custom
        /// UI, when the add-in is switched off or the ID is not listed. Otherwise it returns the
        /// localized XML of the matching embedded resource, and several read views of mail and
        /// meeting items share one layout. If the resource name is not found, GetResourceText
        /// yields null, which is returned unchanged.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            string customUI = string.Empty;

            // Checked before the switch so that a disabled add-in adds no controls to any ribbon.
            if (!ThisAddIn.m_DominoAddinShouldRun)
            {
                return string.Empty;
            }



            switch (ribbonID)
            {
                case "Microsoft.Outlook.Response.CounterPropose":
                case "Microsoft.Outlook.Mail.Read":
                case "Microsoft.Outlook.Response.Read":
                case "Microsoft.Outlook.MeetingRequest.Read":
                    customUI = GetResourceText("DominoAddin.MailRibbon.xml");
                    break;
                case "Microsoft.Outlook.Appointment":
                    customUI = GetResourceText("DominoAddin.RoomFinder.xml");
                    break;
                case "Microsoft.Outlook.Explorer":
                    customUI = GetResourceText("DominoAddin.BackStageRibbon.xml");
                    break;
                case "Microsoft.Outlook.Mail.Compose":
                    customUI = GetResourceText("DominoAddin.MailSecurityRibbon.xml");
                    break;
                default:
                    return String.Empty;
            }
            return customUI;
        }

        /// <summary>
        /// Stores the handle Outlook passes when the ribbon loads; every later InvalidateControl
        /// call goes through it.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            ribbon = ribbonUI;
        }


        #endregion IRibbonExtensibility Members


        /// <summary>
        /// Image getter for the open-in-browser button; it always returns the same embedded bitmap.
        /// </summary>
        public System.Drawing.Bitmap MailOpen_Image(IRibbonControl control)
        {
            return (global::DominoAddin.Properties.Resources.ibmLogoGray30);
        }

        /// <summary>
        /// Returns the raw header text of the item in focus, or null. In an explorer window the
        /// first selected mail or meeting item is used, and any other active window is treated as
        /// an inspector. Null comes back when no inspector is found or the item has no
        /// PropertyAccessor, so callers must check before searching the text.
        /// </summary>
        private String getMailHeader()
        {
            Inspector inspector = null;

            if (Globals.ThisAddIn.Application.ActiveWindow() is Explorer)
            {
                Selection sel = ((dynamic)Globals.ThisAddIn.Application.ActiveWindow()).Selection as Selection;
                if (sel.Count > 0)
                {
                    // Selection indexes start at 1, so this is the first selected item.
                    dynamic selItem = sel[1];
                    if (selItem is MailItem || selItem is MeetingItem)
                    {
                        inspector = ((dynamic)selItem).GetInspector;
                    }
                }
            }
            else
            {
                inspector = (Inspector)Globals.ThisAddIn.Application.ActiveWindow();
            }

            if (inspector == null || inspector.CurrentItem == null ||
                ((dynamic)inspector.CurrentItem).PropertyAccessor == null)
            {
                return null;
            }

            // Reads the header string through the PropertyAccessor with a MAPI property tag URI.
            // Callers then search the returned text for header names such as the UNID line.
            return ((dynamic)inspector.CurrentItem).PropertyAccessor.GetProperty
                ("http://schemas.microsoft.com/mapi/proptag/0x007D001E");
        }
        /// <summary>
        /// True when the item in the active inspector sits in a store whose display name exactly
        /// equals the session user's address. Returns false when there is no inspector, no current
        /// item or no parent folder.
        /// </summary>
        internal bool isPrimaryAccount()
        {
            Inspector inspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (inspector != null)
            {
                dynamic curItem = inspector.CurrentItem;
                if (curItem != null)
                {
                    Folder f = ((dynamic)curItem).Parent;
                    if (f != null)
                    {
                        string curUser = ThisAddIn.GetApplication.Session.CurrentUser.Address;
                        string currentMailbox = f.Store.DisplayName;
                        return currentMailbox.Equals(curUser);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Visible only when the header text holds the UNID marker, neither the server nor the mail
        /// file setting is the literal "disabled", and isPrimaryAccount agrees. Items whose header
        /// text is null keep the button hidden.
        /// </summary>
        public bool MailOpen_Visible(IRibbonControl control)
        {
            bool isVisible = false;
            String unidHeader = getMailHeader();
            if (unidHeader != null && unidHeader.Contains("X-IBM-UNID"))
            {
                if (UserAccount.dominoServer == "disabled" || UserAccount.mailFile == "disabled")
                {
                    TraceMsg.Verbose("hiding 'mail open' button");
                    isVisible = false;
                }
                else if (isPrimaryAccount())
                {
                    isVisible = true;
                }
                else
                {
                    isVisible = false;
                }
            }

            return (isVisible);
        }

        /// <summary>
        /// Builds a web URL for the item from its UNID header and opens it with the default
        /// handler.
        /// </summary>
        public void MailOpen_Click(IRibbonControl control)
        {
            String unidHeader = getMailHeader();

            if ((unidHeader != null) && (unidHeader.Contains("X-IBM-UNID")))
            {
                // 12 is the length of the header name plus the colon and space, so s points at the
                // first UNID character. Example: the name found at index 100 gives s = 112, and a
                // line break at 144 then gives a 32-character UNID.
                int s = (unidHeader.IndexOf("X-IBM-UNID: ")) + 12;
                int t = unidHeader.IndexOf("\r\n", s);
                String unid = unidHeader.Substring(s, (t - s));

                // A value of any length other than 32 is logged and not opened.
                if (unid.Length != 32)
                {
                    TraceMsg.Verbose("MailOpen_Click: Problem with UNID length. " + unid);
                    return;
                }

                String proto = GlobalClass.HTTP_PROTOCOL;
                // A pending-encryption marker anywhere in the headers switches the URL to the
                // HTTPS prefix.
                if (unidHeader.Contains("X-IBM-ENCRYPT-PEND"))
                {
                    proto = GlobalClass.HTTPS_PROTOCOL;
                }
                // The URL is the prefix, server, mail file path, "0/", the UNID and
                // "/?OpenDocument", joined with no separators added.
                String url = proto + UserAccount.dominoServer + UserAccount.mailFile + "0/" + unid +
                    "/?OpenDocument";

                try
                {
                    // Process.Start on a URL hands it to the system's default handler. Failures
                    // are logged and shown to the user instead of propagating into Outlook.
                    System.Diagnostics.Process.Start(url);
                }
                catch (System.Exception ex)
                {
                    TraceMsg.Error(ex);
                    ThisAddIn.MessageBoxError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Toggles the word "encrypt" in the DominoSecurityFlags text property of an unsent mail;
        /// EntryID is null until the item is saved, so saved or received items are left alone.
        /// Holding Shift while clicking clears UserAccount.notesIdPassword first. The pressed
        /// argument is unused, and the current state comes from the property text.
        /// </summary>
        public void MailEncrypt_Click(IRibbonControl control, Boolean pressed)
        {
            Inspector inspector = control.Context as Inspector;
            if (inspector == null)
                return;

            MailItem mail = inspector.CurrentItem as MailItem;
            if (Control.ModifierKeys == Keys.Shift)
            {
                UserAccount.notesIdPassword = null;
            }

            if (mail != null && mail.EntryID == null)
            {
                // Creates the property on first use so the lookups below find it.
                if (mail.UserProperties["DominoSecurityFlags"] == null)
                {
                    mail.UserProperties.Add("DominoSecurityFlags", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText, false, Microsoft.Office.Interop.Outlook.OlFormatText.olFormatTextText);
                }

                // The flags are concatenated words rather than a list. Example: "sign" plus a
                // click gives "signencrypt", and a second click removes the word again, leaving
                // "sign".
                if (((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Contains("encrypt"))
                {
                    mail.UserProperties["DominoSecurityFlags"].Value = 
                        ((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Replace("encrypt", "");
                }
                else
                {
                    mail.UserProperties["DominoSecurityFlags"].Value =
                        ((dynamic)mail.UserProperties["DominoSecurityFlags"].Value) + "encrypt";
                }

                // If AddEncryptSignProperties reports failure, the word is taken out again and the
                // toggle is invalidated so Outlook asks for its state anew.
                bool isUpdated = ThisAddIn.AddEncryptSignProperties(mail);

                if (!isUpdated)
                {
                    if (((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Contains("encrypt"))
                    { 
                        mail.UserProperties["DominoSecurityFlags"].Value =
                            ((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Replace("encrypt", "");
                    }
                    ribbon.InvalidateControl("MailEncrypt");
                }

                // Sets a named MAPI property to false on every toggle, after the flags are
                // settled.
                mail.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B", false);
            }
        }
        /// <summary>
        /// The encrypt and sign toggles are enabled only when the open item is sent from the
        /// session user's own address.
        /// </summary>
        public bool EncryptBtnGetEnabled(IRibbonControl control)
        {
            return SendingAsMyself();
        }
        public bool SignBtnGetEnabled(IRibbonControl control)
        {
            return SendingAsMyself();
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the sending address with the session user's address;
        /// a mismatch is logged with both values.
        /// </summary>
        static bool IsMyOwnAddress(string sendingAddr)
        {
            string currentUserAddress = ThisAddIn.GetApplication.Session.CurrentUser.Address;
            bool isOwnAddress = sendingAddr.Equals(currentUserAddress);

            if (!isOwnAddress)
            {
                TraceMsg.Verbose("SendingAsMyself returning false. " + currentUserAddress + " != " + sendingAddr);
            }
            return isOwnAddress;
        }

        /// <summary>
        /// With no argument, the active inspector's item is checked, and false is returned when
        /// there is no inspector or item. An item passed in is accessed dynamically through
        /// SendUsingAccount.CurrentUser.Address.
        /// </summary>
        internal static bool SendingAsMyself(dynamic curItem = null)
        {
            if (curItem == null)
            {
                Inspector inspector = Globals.ThisAddIn.Application.ActiveInspector();
                if ((inspector == null) || (inspector.CurrentItem == null))
                {
                    return false;
                }
                curItem = inspector.CurrentItem;
            }

            return IsMyOwnAddress(((dynamic)curItem).SendUsingAccount.CurrentUser.Address);
        }
        /// <summary>
        /// Same toggle as MailEncrypt_Click, applied to the word "sign". The inspector comes from
        /// Outlook's active inspector rather than the control's context, and Shift has no effect.
        /// Replace removes every occurrence, so "signencrypt" toggled off becomes "encrypt".
        /// </summary>
        public void MailSign_Click(IRibbonControl control, Boolean pressed)
        {
            Inspector inspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (inspector == null)
                return;

            MailItem mail = inspector.CurrentItem as MailItem;

            if (mail != null && mail.EntryID == null)
            {
                if (mail.UserProperties["DominoSecurityFlags"] == null)
                {
                    mail.UserProperties.Add("DominoSecurityFlags", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText, false, Microsoft.Office.Interop.Outlook.OlFormatText.olFormatTextText);
                }

                if (((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Contains("sign"))
                {
                    mail.UserProperties["DominoSecurityFlags"].Value = ((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Replace("sign", "");
                }
                else
                {
                    mail.UserProperties["DominoSecurityFlags"].Value = ((dynamic)mail.UserProperties["DominoSecurityFlags"].Value) + "sign";
                }
                bool isUpdated = ThisAddIn.AddEncryptSignProperties(mail);

                if (!isUpdated)
                {
                    if (((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Contains("sign"))
                    {
                        mail.UserProperties["DominoSecurityFlags"].Value = ((dynamic)mail.UserProperties["DominoSecurityFlags"].Value).Replace("sign", "");
                    }
                    ribbon.InvalidateControl("MailSign");
                }

                mail.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B", false);
            }
        }

        //used to setup OOO response & Check if logged in
        public static bool putOOOInfo(string postData)
        {
            // Sends the serialized settings as a PUT to UserAccount.oooURL. Any exception gives
            // false, and one whose message contains "Invalid" also clears the saved password and
            // the cached out-of-office response.
            try
            {
                DominoRestServices.MakeRestPutRequest(UserAccount.oooURL, postData, "PUT", false);
                return true;
            }
            catch (Exception ex)
            {
                TraceMsg.Error(ex);
                if (ex.Message.Contains("Invalid"))
                {
                    UserAccount.ClearPassword();
                    GlobalClass.ClearOOOResponse();
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the cached response from GlobalClass. Callers treat null as an error in the
        /// settings dialog and as "out-of-office off" in the getters.
        /// </summary>
        public static OOOResponse GetOOOInfo()
        {
            OOOResponse retObj = null;
            retObj = GlobalClass.oooResponse;
            return retObj;
        }

        internal static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            string configSettingsKey = UserAccount.configSettingsKey;
            string ignoreSslErrors = Registry.GetValue(configSettingsKey, "IgnoreSslErrors", 0) as string;
            if ("true".Equals(ignoreSslErrors))
            {
                return true;
            }
            else
            {
                // In every remaining case the certificate is accepted only when no SSL policy
                // errors were reported.
                if (policyErrors == SslPolicyErrors.None)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Extracts the URI from address
        /// </summary>
        public string ExtractURI(string text)
        {
            // Returns the text between the first '<' and the next '>'. Example: "Name <x>" gives s
            // = 5, t = 7 and Substring(6, 1) = "x". Text without '<' is returned unchanged.
            int s = text.IndexOf("<");

            if (s != -1)
            {
                int t = text.IndexOf(">", s);
                return text.Substring(s + 1, t - s - 1);
            }
            else
            {
                return text;
            }
        }

        /// <summary>
        /// Creates the URL from URI
        /// Locate the actual domino server
        /// Append the servlet traveler path
        /// Append the query parameters
        /// </summary>
        public string CreateURL(string URI)
        {
            // Starts from the HTTP prefix and scans each '&'-separated part in order. The
            // encrypted-mail marker appends the server and retrieve path, filename and deviceId
            // parts are copied as they are, and the encryptpw marker appends the stored password
            // as a password parameter. Example:
            // "...dominoencryptedemail&filename=a.txt&deviceId=7" yields prefix + server +
            // "/servlet/traveler/?action=retrieveEncrypted&filename=a.txt&deviceId=7". Parts are
            // appended in input order, so the marker must come first for the path to precede the
            // parameters.
            string url = GlobalClass.HTTP_PROTOCOL;

            char[] splitter = { '&' };
            String[] parm = URI.Split(splitter);

            foreach (string p in parm)
            {
                if (p.Contains("dominoencryptedemail"))
                {
                    url = url + UserAccount.dominoServer + "/servlet/traveler/?action=retrieveEncrypted";
                }

                if (p.Contains("filename"))
                {
                    url = url + "&" + p;
                }

                if (p.Contains("deviceId"))
                {
                    url = url + "&" + p;
                }

                if (p.Contains("encryptpw"))
                {
                    url = url + "&" + "password=" + UserAccount.password;
                }
            }
            return url;
        }

        /// <summary>
        /// Cuts from the first "&lt;html" through the end of the next "&lt;/html&gt;". The length t
        /// + 7 - s covers the seven-character closing tag: s = 10 and t = 50 give 47 characters,
        /// ending at index 56. Text without "&lt;html" is returned unchanged.
        /// </summary>
        private string ExtractHTMLBody(string text)
        {
            int s = text.IndexOf("<html");

            if (s != -1)
            {
                int t = text.IndexOf("</html>", s);
                return text.Substring(s, t + 8 - s - 1);
            }
            else
            {
                return text;
            }
        }

        /// <summary>
        /// Turn off the Out of Office feature and invalidate the related items
        /// </summary>
        public void buttonBackStageTurnoff_Click(IRibbonControl control)
        {
            // Sends settings with enabled false and every text field empty. The cache is replaced
            // only when the PUT succeeds, but the Turnoff button and label are invalidated either
            // way so their getters read the cache again.
            OOOResponse oooResponseObject = new OOOResponse();
            oooResponseObject.enabled = false;
            oooResponseObject.start = "";
            oooResponseObject.appendReturnToSubject = false;
            oooResponseObject.message = "";
            oooResponseObject.end = "";
            oooResponseObject.subject = "";
            oooResponseObject.sendToExternal = false;

            string postObj = DominoRestServices.Serialize<OOOResponse>(oooResponseObject);

            if (putOOOInfo(postObj))
            {
                GlobalClass.oooResponse = oooResponseObject;
            }

            ribbon.InvalidateControl("Turnoff");
            ribbon.InvalidateControl("label");
        }

        public void buttonBackStageOOO_Click(IRibbonControl control)
        {
            // After a cancelled login the controls are refreshed, and the handler goes on only if
            // a password can now be read.
            if (UserAccount.loginCancelledByUser)
            {
                backstage_InvalidateControls();
                if (UserAccount.password == null)
                {
                    return;
                }
            }

            // A null cache means no current settings are known, so the dialog is not shown.
            OOOResponse oooResponseObject = GetOOOInfo();

            if (oooResponseObject == null)
            {
                ThisAddIn.MessageBoxError(ThisAddIn.tr("OOOError"));
                return;
            }

            OOOForm outOfOfficeForm = new OOOForm(oooResponseObject);

            DialogResult dr = outOfOfficeForm.ShowDialog();

            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                // Only the enabled flag, times, message and external flag come from the form. The
                // return-to-subject flag is always true, and the subject is the translated default
                // text.
                OOOResponse oooObject = new OOOResponse();
                oooObject.enabled = outOfOfficeForm.OOO_Enabled;
                oooObject.start = outOfOfficeForm.OOO_TimeStart;
                oooObject.appendReturnToSubject = true;
                oooObject.message = outOfOfficeForm.OOO_Response;
                oooObject.end = outOfOfficeForm.OOO_TimeEnd;
                oooObject.subject = ThisAddIn.tr("AutoReplyDefaultMsg");
                oooObject.sendToExternal = outOfOfficeForm.OOO_OutSideOrg;

                string postObj = DominoRestServices.Serialize<OOOResponse>(oooObject);
                // The cache is updated only on success; the controls are invalidated in both
                // cases.
                bool s = putOOOInfo(postObj);
                if (s)
                {
                    GlobalClass.oooResponse = oooObject;
                }

                backstage_InvalidateControls();
                return;
            }
        }

        /// <summary>
        /// Hidden when the password-change URL setting is the literal "disabled".
        /// </summary>
        public bool securityVisible(IRibbonControl control)
        {
            if (UserAccount.pwURL.Equals("disabled"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the password-change URL with the default handler, or shows an info message when
        /// the setting is "disabled".
        /// </summary>
        public void buttonBackStageSecurity_Click(IRibbonControl control)
        {
            string pwURL = UserAccount.pwURL;

            if (!(pwURL.Equals("disabled")))
            {
                try
                {
                    System.Diagnostics.Process.Start(pwURL);
                }
                catch (System.Exception ex)
                {
                    TraceMsg.Error(ex);
                    ThisAddIn.MessageBoxError(ex.Message);
                }
            }
            else
            {
                ThisAddIn.MessageBoxInfo(ThisAddIn.tr("pwURLDisabled"));
            }

        }

        public static void refreshMailQuotaUsage()
        {
            var ret = GlobalClass.quotaResponse;
        }

        /// <summary>
        /// Makes Outlook query every quota-related backstage control again, so their getters
        /// recompute images, visibility and text from GlobalClass.quotaResponse.
        /// </summary>
        public void backstage_invalidateQuotaControls()
        {
            refreshMailQuotaUsage();
            ribbonInstance.InvalidateControl("MailQuotaUsageImage");
            ribbonInstance.InvalidateControl("MailBoxCleanupButton");
            ribbonInstance.InvalidateControl("MailQuotaUsageImage2");
            ribbonInstance.InvalidateControl("MailQuotaUsageWarningLabel");
            ribbonInstance.InvalidateControl("QuotaDetailsButton2");
        }

        /// <summary>
        /// Refreshes the out-of-office controls first, then the quota controls.
        /// </summary>
        public void backstage_InvalidateControls()
        {
            // for TurnOff & Label buttons
            ribbonInstance.InvalidateControl("Turnoff");
            ribbonInstance.InvalidateControl("label");
            backstage_invalidateQuotaControls();
       }

        /// <summary>
        /// Called when the backstage opens. With a cancelled login only the refresh runs. Otherwise
        /// GlobalClass.showError is false during the quota refresh and is set back to true right
        /// after.
        /// </summary>
        public void backstage_onShow(object context)
        {
            if (UserAccount.loginCancelledByUser)
            {
                backstage_InvalidateControls();
                return;
            }

            GlobalClass.showError = false;
            backstage_invalidateQuotaControls();
            GlobalClass.showError = true;
        }

        /// <summary>
        /// Open the Help Dialog Window
        /// </summary>

        public void buttonBackStageHelp_Click(IRibbonControl control)
        {
            // Shows the help dialog modally; its result changes nothing.
            HelpForm HelpFormDialog = new HelpForm();
            DialogResult dr = HelpFormDialog.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
        }

        /// <summary>
        /// Open the AssignDelegates dialog to enter User, access permissions and 
        /// confidential items access permission
        /// </summary>
        public void btnAssignDelegateClicked(IRibbonControl control)
        {
            // The password is read while the login-cancelled flag is set, and the handler goes on
            // only if the flag is clear after that read. GlobalClass.skipRestCall then stops the
            // dialog with a trust failure message.
            if (UserAccount.loginCancelledByUser)
            {
                String s = UserAccount.password;
                if (UserAccount.loginCancelledByUser)
                {
                    return;
                }
            }

            if (GlobalClass.skipRestCall())
            {
                ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                return;
            }

            DelegationForm assignDelegateForm = new DelegationForm();
            DialogResult dr = assignDelegateForm.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
        }

        /// <summary>
        /// Open the Access Anothers Account dialog to view the details related to acces anothers account
        /// The screen view is dependant on the access type.
        /// </summary>
        public void btnAccessAnothersAccountClicked(IRibbonControl control)
        {
            // Runs the same login and trust checks as btnAssignDelegateClicked before opening its
            // dialog.
            if (UserAccount.loginCancelledByUser)
            {
                String s = UserAccount.password;
                if (UserAccount.loginCancelledByUser)
                {
                    return;
                }
            }

            if (GlobalClass.skipRestCall())
            {
                ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                return;
            }

            DelegateAccessAnothersAccountForm accessAnothersAccountForm = new DelegateAccessAnothersAccountForm();
            DialogResult dr = accessAnothersAccountForm.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
        }

        /// <summary>
        /// Returns the path of the product documentation for the current language
        /// </summary>
        public static string getCurrentLanguageHelpPath()
        {
            // Looks for the help file under the assembly's Help folder, most specific first: the
            // full culture name (e.g. de-DE), then the two-letter language (de), then the Help
            // folder itself. The last path is returned whether or not a file exists there.
            string helpFile = "IMAO.chm";
            string helpDir = "Help";

            // get the dir from the current executing assembly
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
            // CodeBase is a file URI, so the directory string begins with a "file:\" prefix, which
            // is stripped to leave a plain path.
            directory = directory.Replace("file:\\", "");

            // get the help file for the current culture - ex. Help/en-US/imao.chm
            string currentCultureName = CultureInfo.CurrentCulture.Name;
            string helpPath = Path.Combine(directory, helpDir, currentCultureName, helpFile);
            if (File.Exists(helpPath))
                return helpPath;

            // get the help file for the current culture's language - ex. Help/en/imao.chm
            currentCultureName = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            helpPath = Path.Combine(directory, helpDir, currentCultureName, helpFile);
            if (File.Exists(helpPath))
                return helpPath;

            // get the help file at the top Help dir
            helpPath = Path.Combine(directory, helpDir, helpFile);
            return helpPath;
        }

        /// <summary>
        /// Opens the help file with its associated program; any exception from the launch is logged
        /// and shown.
        /// </summary>
        public void btnProdDocClicked(IRibbonControl control)
        {
            string helpPath = getCurrentLanguageHelpPath();

            try
            {
                System.Diagnostics.Process.Start(helpPath);
            }
            catch (Exception ex)
            {
                TraceMsg.Error(ex);
                ThisAddIn.MessageBoxError(ex.Message);
            }
        }

        /// <summary>
        /// Shows the diagnostics dialog modally.
        /// </summary>
        public void btnDiagnosticsClicked(IRibbonControl control)
        {
            DiagnosticForm diagnosticsForm = new DiagnosticForm();
            diagnosticsForm.ShowDialog();
        }

        /// <summary>
        /// Open the HelpForm
        /// </summary>
        public void btnAboutClicked(IRibbonControl control)
        {
            HelpForm aForm = new HelpForm();
            aForm.ShowDialog();
        }

        /// <summary>
        /// Open the FindRooms dialog window 
        /// </summary>
        public void RoomFindDialog_Click(IRibbonControl control)
        {
            // Checks trust first, then shows the room picker for the item in the active inspector.
            // On OK, the chosen time and time zone are copied into the appointment unless it is
            // the master of a recurring series. Each picked room is then added as a recipient and
            // resolved.
            if (GlobalClass.skipRestCall())
            {
                ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                return;
            }

            Inspector inspector = Globals.ThisAddIn.Application.ActiveInspector();
            AppointmentItem apptItem = inspector.CurrentItem as AppointmentItem;

            RoomPickerForm roomsFindForm = new RoomPickerForm();
            DialogResult dr = roomsFindForm.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                var selectedRooms = roomsFindForm.RP_SelectedRooms;

                // take over the time chosen in the dialog unless it is a recurring meeting
                if (apptItem.RecurrenceState != OlRecurrenceState.olApptMaster)
                {
                    TimeZones timeZones = Globals.ThisAddIn.Application.TimeZones;
                    apptItem.StartInStartTimeZone = roomsFindForm.getStartTime;
                    // Start and end both use the single time zone ID returned by the dialog,
                    // looked up in Outlook's TimeZones collection.
                    apptItem.StartTimeZone = timeZones[roomsFindForm.timeZoneId];
                    apptItem.EndInEndTimeZone = roomsFindForm.getEndTime;
                    apptItem.EndTimeZone = timeZones[roomsFindForm.timeZoneId];
                }

                List<FreeroomResponse.room> pickedRooms = roomsFindForm.GetSelectedRooms();

                // if there were any items selected from the available dropdown box
                // add to the appoinmentItem
                if (pickedRooms.Count > 0)
                {
                    foreach (FreeroomResponse.room r in pickedRooms)
                    {
                        var oRooms = apptItem.Recipients.Add(r.email);
                        // The resource type adds the room as a meeting resource rather than an
                        // attendee, and Resolve checks the address against the address book.
                        oRooms.Type = (int)OlMeetingRecipientType.olResource;
                        oRooms.Resolve();
                    } // foreach
                } // if

            }
        }// method RoomFindDialog_Click

        /// <summary>
        /// Handle any properties specific changes on Outlook item
        /// This is to refresh the Room Finder button when the meeting status
        /// or the all day setting of a meeting changes.
        /// </summary>
        public void PropChangeHandler(string propName)
        {
            // Invalidating the room finder control makes Outlook query it again after the meeting
            // status or all-day flag changes; other property names are ignored.
            if (propName.Equals("MeetingStatus") || propName.Equals("AllDayEvent"))
            {
                ThisAddIn.sr.ribbonInstance.InvalidateControl("DominoRoomFinder");
            }
        }
        /// <summary>
        /// In an explorer, visible only when the first selected item is a sent mail. In an
        /// inspector, visible for appointments and mail. An explorer with an empty selection, and
        /// any other context, falls through to true.
        /// </summary>
        public bool AppointmentTabGetVisible(IRibbonControl control)
        {
            Explorer exp = control.Context as Explorer;
            Inspector insp = control.Context as Inspector;
            if (exp != null)
            {
                Selection sel = exp.Selection as Selection;
                if (sel.Count > 0)
                {
                    MailItem selItem = sel[1] as MailItem;
                    return selItem != null && selItem.Sent;
                }
            }
            else if (insp != null)
            {
                return insp.CurrentItem is AppointmentItem ||
                    insp.CurrentItem is MailItem;
            }

            return true;
        }// method appointmentTabGetVisible

        /// <summary>
        /// Translated description text for the delegate button; the next getter does the same for
        /// the access button.
        /// </summary>
        public string AssignDelegateBtnGetDesc(IRibbonControl control)
        {
            return ThisAddIn.tr("AssignDelegateBtnDesc");
        }

        public string AccessAnothersAccountBtnGetDesc(IRibbonControl control)
        {
            return ThisAddIn.tr("AccessAnothersAccountBtnDesc");
        }

        /// <summary>
        /// Classification returned by getQuotaUsagePercentage; Unknown means the quota data is
        /// missing or disabled.
        /// </summary>
        private enum QuotaUsageStatus
        {
            Normal,
            Warning,
            Critical,
            Unknown,
        };

        /// <summary>
        /// Outline of the quota bar: a 74-by-8-pixel shape with corners cut by 2 pixels, closed by
        /// repeating the first point. It fits the bitmap sized from the two values below.
        /// </summary>
        private static Point[] QuotaStatusBarBorder = {
            new Point(2, 0),
            new Point(71, 0),
            new Point(73, 2),
            new Point(73, 5),
            new Point(71, 7),
            new Point(2, 7),
            new Point(0, 5),
            new Point(0, 2),
            new Point(2, 0)};
        /// <summary>
        /// Thickness of the filled bar in pixels; the bitmap adds 4 to it for the outline.
        /// </summary>
        static int QuotaStatusBarWidth = 4;
        /// <summary>
        /// Pixel length of a full 100% bar, filled from x = 2 to x = 71 inside the outline.
        /// </summary>
        static int QuotaStatusBarTotalLen = 70;

        /// <summary>
        /// Returns the used percentage, truncated to an int and capped at 100, or -1 with Unknown
        /// when there is no data or the quota is disabled. With no warning size, the status is
        /// Critical only above the quota. Otherwise it is Normal up to the warning size, Warning up
        /// to the quota and Critical beyond it. Example: used 450, warning 400, quota 500 gives 90
        /// and Warning, and used 600 gives 100 and Critical.
        /// </summary>
        private int getQuotaUsagePercentage(QuotaResponse q, out QuotaUsageStatus status)
        {
            if (q == null || !q.enabled)
            {
                status = QuotaUsageStatus.Unknown;
                return -1;
            }

            float usedSize = Convert.ToSingle(q.usedSize);
            float quotaSize = Convert.ToSingle(q.quotaSize);
            float warnSize = Convert.ToSingle(q.warningSize);
            // Float division, so a positive used size over a zero quota gives infinity, which the
            // cap turns into 100.
            float percentage = (usedSize / quotaSize);
            percentage *= 100;

            if (percentage > 100)
                percentage = 100;

            if (warnSize == 0)
            {
                // warning size = 0 -- critical only when the quota size is exceeded
                status = (usedSize > quotaSize) ? QuotaUsageStatus.Critical : QuotaUsageStatus.Normal;
            }
            else
            {
                if (usedSize <= warnSize)
                    status = QuotaUsageStatus.Normal;
                else if (usedSize <= quotaSize)
                    status = QuotaUsageStatus.Warning;
                else
                    status = QuotaUsageStatus.Critical;
            }

            return (int)percentage;
        }

        /// <summary>
        /// Draws the quota bar on a transparent 74 x 8 bitmap: the fixed gray outline first, then a
        /// filled bar whose length is the percentage of 70 pixels and whose color follows the
        /// status. Returns null after a cancelled login.
        /// </summary>
        public Bitmap MailQuotaGetUsageImage(IRibbonControl control)
        {
            Bitmap img = null;
            if (UserAccount.loginCancelledByUser)
            {
                return null;
            }
            img = new Bitmap((QuotaStatusBarTotalLen + 4), (QuotaStatusBarWidth + 4), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Graphics dcLable = System.Drawing.Graphics.FromImage(img);
            // SourceCopy writes pixel values instead of blending them, so the drawn colors replace
            // the transparent background exactly.
            dcLable.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;

            System.Drawing.Color linecolor = System.Drawing.Color.FromArgb(255, 152, 152, 152);
            System.Drawing.Brush rauteBrush = new System.Drawing.SolidBrush(linecolor);
            System.Drawing.Pen rautePen = new System.Drawing.Pen(rauteBrush);

            // Shape around quota status line
            dcLable.DrawLines(rautePen, QuotaStatusBarBorder);

            // Line reflecting the quota usage
            QuotaUsageStatus status;
            int usagePct = getQuotaUsagePercentage(GlobalClass.quotaResponse, out status);

            // Integer math: 90% gives 63 pixels, and Unknown's -1 gives -70 / 100 = 0, so no bar
            // is drawn.
            int len = (QuotaStatusBarTotalLen * usagePct) / 100;

            System.Drawing.Color mycolor;
            switch (status)
            {
                case QuotaUsageStatus.Normal: mycolor = System.Drawing.Color.FromArgb(255, 136, 216, 80); break;
                case QuotaUsageStatus.Warning: mycolor = System.Drawing.Color.FromArgb(255, 240, 194, 36); break;
                case QuotaUsageStatus.Critical: mycolor = System.Drawing.Color.FromArgb(255, 255, 0, 0); break;
                default: mycolor = System.Drawing.Color.FromArgb(255, 0, 0, 0); break;
            }

            System.Drawing.Brush mysq = new System.Drawing.SolidBrush(mycolor);
            dcLable.FillRectangle(mysq, 2, 2, len, QuotaStatusBarWidth);

            // The graphics, pen and brushes are released by hand, while the bitmap itself is
            // returned to Outlook.
            dcLable.Dispose();
            rautePen.Dispose();
            rauteBrush.Dispose();
            mysq.Dispose();

            return (img);
        }

        /// <summary>
        /// -1 is the only value that marks missing quota data, so the details button shows whenever
        /// data is present.
        /// </summary>
        public bool MailQuotaDetailsGetVisible(IRibbonControl control)
        {
            // visible when quota info is available
            QuotaUsageStatus status;
            int ret = getQuotaUsagePercentage(GlobalClass.quotaResponse, out status);
            return (ret != -1);
        }

        /// <summary>
        /// Cleanup is offered only in the Warning or Critical state; whether it is enabled depends
        /// separately on the trash count.
        /// </summary>
        public bool CleanupButtonGetVisible(IRibbonControl control)
        {
            QuotaUsageStatus status;
            getQuotaUsagePercentage(GlobalClass.quotaResponse, out status);
            // visible when quota is near or exceeded
            return ( status == QuotaUsageStatus.Warning || status == QuotaUsageStatus.Critical);
        }

        /// <summary>
        /// Requests at most one item from the trash URL only to read the total from the
        /// Content-Range header, taken as the number after the last '/'. Example: "items 0-0/57"
        /// gives 57. Returns 0 when there is no response, no header or any error.
        /// </summary>
        public static int getNumItemsInTrash()
        {
            int ret = 0;

            try
            {
                using (HttpWebResponse serverResponse = DominoRestServices.GetRestResponseFromURL(UserAccount.trashURL + "?start=0&count=1", null, false, "GET"))
                {
                    if (serverResponse != null)
                    {
                        string content_range = serverResponse.Headers["Content-Range"];
                        if (content_range != null)
                        {
                            int lastIndex = content_range.LastIndexOf('/');
                            ret = Convert.ToInt32(content_range.Substring(lastIndex + 1, content_range.Length - lastIndex - 1));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceMsg.Error(e);
            }

            return ret;
        }

        /// <summary>
        /// Enabled only while the cached trash count is above zero.
        /// </summary>
        public bool CleanupButtonGetEnabled(IRibbonControl control)
        {
            // enable the button when the trash folder has items
            int num = GlobalClass.numItemsinTrash;

            if (num > 0)
                return true;
            else
                return false; // disable empty trash folder button when no trash items found.
        }

        /// <summary>
        /// Follows the same Warning-or-Critical rule as the cleanup button.
        /// </summary>
        public bool MailQuotaUsageWarningImageGetVisible(IRibbonControl control)
        {
            // visible when quota is near or exceeded -- i.e. use warning image

            QuotaUsageStatus status;
            getQuotaUsagePercentage(GlobalClass.quotaResponse, out status);
            return (status == QuotaUsageStatus.Warning || status == QuotaUsageStatus.Critical);
        }

        public Bitmap MailQuotaUsageWarningGetImage(IRibbonControl control)
        {
            // return the warning image -- meant to be used when shown together 
            // with a text label
            Bitmap img = global::DominoAddin.Properties.Resources.excl_mark;
            return img;
        }

        /// <summary>
        /// Label text is chosen in this order: the cancelled-login message, then over-quota or
        /// near-quota text followed by the helper text. A Normal status above 0% shows only the
        /// helper text, and 0% or Unknown (-1) shows the unlimited-quota text.
        /// </summary>
        public string MailQuotaUsageWarningLabelGetText(IRibbonControl control)
        {
            if (UserAccount.loginCancelledByUser)
            {
                return ThisAddIn.tr("LoginCancelledByUser");
            }
            QuotaUsageStatus status;
            int usedPct = getQuotaUsagePercentage(GlobalClass.quotaResponse, out status);

            // visible when quota is near or exceeded
            if (status == QuotaUsageStatus.Critical)
            {
                return ThisAddIn.tr("MailOverQuota") + " " + ThisAddIn.tr("DBMHelperText");
            }
            else if (status == QuotaUsageStatus.Warning)
            {
                return ThisAddIn.tr("MailAlmostAtQuota") + " " + ThisAddIn.tr("DBMHelperText");
            }
            else
            {
                if (usedPct > 0)
                {
                    return ThisAddIn.tr("DBMHelperText");
                }
                else
                {
                    return ThisAddIn.tr("UnlimitedQuota");
                }
            }
        }

        /// <summary>
        /// Runs the trash cleanup. Under the lock, a second call while a form exists only sets that
        /// form to InProgress and returns. Otherwise the trash is listed, each entry is deleted on
        /// a background task, and the modal progress form on the UI thread receives posted updates
        /// until the task posts Finished and clears the field.
        /// </summary>
        private void EmptyTrash()
        {
            lock (mcpfMutex)
            {
                if (mcpf != null)
                {
                    mcpf.updateState(MailCleanupProgressForm.CleanupInfoDialogState.InProgress);
                    return;
                }
                else
                {
                    mcpf = new MailCleanupProgressForm();
                }
            }

            // Captured on the UI thread before the task starts, because the background work posts
            // every form update back through it.
            SynchronizationContext uiContext = SynchronizationContext.Current;
            MailInfo[] mailInfo = null;

            int numItems = GlobalClass.numItemsinTrash = GlobalClass.UNINITIALIZED;
            numItems = GlobalClass.numItemsinTrash;

            // populate the contents of the trash folder
            try
            {
                string url = string.Format("{0}?start=0&count={1}", UserAccount.trashURL, numItems);
                mailInfo = DominoRestServices.getRestData<MailInfo[]>(url);
                // A null listing ends quietly and an empty one ends with an info message. In both
                // cases the field is cleared first, so later clicks are not treated as a running
                // cleanup.
                if (mailInfo == null || mailInfo.Length == 0)
                {
                    // Nothing to cleanup
                    lock (mcpfMutex)
                    {
                        mcpf = null;
                    }
                    if (mailInfo != null)
                    {
                        ThisAddIn.MessageBoxInfo(ThisAddIn.tr("TrashEmpty"));
                    }
                    return;
                }
            }
            catch (Exception)
            {
                // A listing error also clears the field, without a message.
                lock (mcpfMutex)
                {
                    mcpf = null;
                }
                return;
            }

            // The progress bar gets one step per listed item, and each deletion below posts
            // exactly one updateProgress.
            mcpf.initializeProgressbar(mailInfo.Length);


            // Perform Empty trash operation in background to prevent our window from hanging
            Task.Factory.StartNew(() =>
            {
                // Sends DELETE requests one at a time on a thread-pool thread, leaving the UI
                // thread free to run the modal progress form.
                foreach (MailInfo i in mailInfo)
                {
                    // Delete Mail Item
                    try
                    {
                        string fullPath = GlobalClass.HTTP_PROTOCOL + UserAccount.dominoServer + i.href;
                        using (DominoRestServices.GetRestResponseFromURL(fullPath, UserAccount.password, false, "DELETE"))
                        {
                        }
                    }
                    catch (System.Exception)
                    {
                        // ignore -- this is still not considered fatal error as 
                        // the item can permanently exist in trash folder but 
                        // stop showing the fact that user currently has 
                        // items in trash.                                                
                    }

                    // Posted even when the delete failed, so the bar always reaches its end.
                    uiContext.Post(new SendOrPostCallback(unused => mcpf.updateProgress()), null);
                }
                // Resets the cached trash count once every deletion has been attempted.
                GlobalClass.numItemsinTrash = GlobalClass.UNINITIALIZED;

                // Queued after all progress updates: the form switches to Finished before the
                // field is cleared, and the quota controls are refreshed last.
                uiContext.Post(new SendOrPostCallback(unused =>
                {
                    mcpf.updateState(MailCleanupProgressForm.CleanupInfoDialogState.Finished);
                    lock (mcpfMutex)
                    {
                        mcpf = null;
                    }
                }), null);

                uiContext.Post(new SendOrPostCallback(unused => backstage_invalidateQuotaControls()), null);
                return;
            });

            // ShowDialog blocks here, and its message loop runs the callbacks posted by the task.
            mcpf.ShowDialog();
        }

        /// <summary>
        /// Entry point for cleanup. A running cleanup only sets its form to InProgress. Otherwise
        /// the login and trust checks run, then a confirmation dialog, and only OK starts
        /// EmptyTrash.
        /// </summary>
        public void MailCleanupButtonClicked(IRibbonControl control)
        {
            // there is already a mcpf currently in use -- meaning, empty trash operation
            // has been recently performed.
            lock (mcpfMutex)
            {
                if (mcpf != null)
                {
                    mcpf.updateState(MailCleanupProgressForm.CleanupInfoDialogState.InProgress);
                    return;
                }
            }

            if (UserAccount.loginCancelledByUser)
            {
                // After a cancelled login the password is read again; the controls are refreshed,
                // and the handler stops if the password is still null.
                String s = UserAccount.password;
                backstage_InvalidateControls();
                if (s == null)
                {
                    return;
                }
            }

            if (GlobalClass.skipRestCall())
            {
                ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                return;
            }

            // open dialog for the first time
            MailCleanupForm mc = new MailCleanupForm();

            DialogResult dr = mc.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                EmptyTrash();
                return;
            }
            return;
        }

        /// <summary>
        /// Clears the cached quota response, then builds the details dialog from
        /// GlobalClass.quotaResponse. The dialog gets the bar image, a text with sizes and
        /// percentage, the server name and an accessible name with the same figures.
        /// </summary>
        public void QuotaDetailsButtonClicked(IRibbonControl control)
        {
            GlobalClass.quotaResponse = null;
            QuotaInfoForm ma = new QuotaInfoForm();

            // generate image base on current quota response status
            ma.SetImage(MailQuotaGetUsageImage(null));

            QuotaUsageStatus status;
            int usedPct = getQuotaUsagePercentage(GlobalClass.quotaResponse, out status);

            // Sizes are divided by 1024 with integer division before being shown with the megabyte
            // label; for example, 51300 becomes 50.
            int usedSize = Convert.ToInt32(GlobalClass.quotaResponse.usedSize) / 1024;
            int quotaSize = Convert.ToInt32(GlobalClass.quotaResponse.quotaSize) / 1024;

            ma.SetText(usedSize + " " + ThisAddIn.tr("Megabyte_abbrev") + " / " +
                quotaSize + " " + ThisAddIn.tr("Megabyte_abbrev") + " (" +
                usedPct + "%)");

            ma.SetServerName(UserAccount.dominoServer);

            // accessibility
            ma.AccessibleName = usedSize + " Mega bytes used, quota " + quotaSize + " Mega bytes, " +
                usedPct + "% used, Mail server: " + UserAccount.dominoServer;

            ma.ShowDialog();
        }
        /// <summary>
        /// Tab label: the cancelled-login text, the auto-reply status when out-of-office is on,
        /// otherwise null.
        /// </summary>
        public string MyBackstageTab_GetLabel(IRibbonControl control)
        {
            if (UserAccount.loginCancelledByUser)
            {
                return ThisAddIn.tr("LoginCancelledByUser");
            }
            String tabname = null;

            OOOResponse ooObj = GetOOOInfo();

            if (ooObj != null && ooObj.enabled)
            {
                tabname = ThisAddIn.tr("AutoReplyStatus");
            }

            return tabname;
        }

        /// <summary>
        /// The backstage tab shows only in explorer windows, not in item inspectors.
        /// </summary>
        public bool MyBackstageTab_GetVisible(IRibbonControl control)
        {
            object whereami = control.Context;
            if (whereami is Microsoft.Office.Interop.Outlook.Explorer)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Resets the login-cancelled flag, reads the password and logs any exception; the group is
        /// always visible.
        /// </summary>
        public bool OOOGrp_GetVisible(IRibbonControl control)
        {
            UserAccount.loginCancelledByUser = false;
            try
            {
                String s = UserAccount.password;

                if (s != null && s.Length >= 0)
                {
                    UserAccount.loginCancelledByUser = false;
                }
            }
            catch (Exception e)
            {
                TraceMsg.Error(e);
            }
            return true;
        }

        /// <summary>
        /// The turn-off button shows only when the login was not cancelled and the cached settings
        /// report out-of-office on.
        /// </summary>
        public bool MyBackstageButton_GetVisible(IRibbonControl control)
        {
            if (UserAccount.loginCancelledByUser)
            {
                return false;
            }

            OOOResponse ooObj = GetOOOInfo();
            if (ooObj != null && ooObj.enabled)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The info label is visible after a cancelled login, checked before and after reading the
        /// cache, or when out-of-office is on.
        /// </summary>
        public bool OOOInfoLabel_GetVisible(IRibbonControl control)
        {
            if (UserAccount.loginCancelledByUser)
            {
                return true;
            }
            OOOResponse ooObj = GetOOOInfo();
            if (UserAccount.loginCancelledByUser)
            {
                return true;
            }
            if (ooObj != null && ooObj.enabled)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Strips the two-character "${" prefix and the closing brace: "${Title}" (length 8) gives
        /// Substring(2, 5) = "Title". Null input, or input of three characters or fewer, gives
        /// null.
        /// </summary>
        private static string getVarName(string varExpr)
        {
            if (varExpr != null && varExpr.Length > 3)
            {
                int length = varExpr.Length;
                return varExpr.Substring(2, length - 3);
            }
            return null;
        }

        /// <summary>
        /// Replaces every ${name} token made of letters, digits or underscores with
        /// ThisAddIn.tr(name). Replace swaps all copies of a token at once, so a repeated token is
        /// translated again but changes nothing further.
        /// </summary>
        private static string localizeResource(string xmlTemplate)
        {
            string outStr = xmlTemplate;
            for (Match m = Regex.Match(xmlTemplate, @"\$\{[0-9a-zA-Z_]+\}");
                m.Success;
                m = m.NextMatch())
            {
                string s2 = getVarName(m.Value);
                if (s2 != null)
                {
                    outStr = outStr.Replace(m.Value, ThisAddIn.tr(s2));
                }
            }
            return outStr;
        }
        /// <summary>
        /// Finds the embedded resource whose name matches regardless of case, reads all of it and
        /// localizes it. Returns null when no name matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return localizeResource(resourceReader.ReadToEnd());
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Public accessor for the handle stored by Ribbon_Load; the invalidation helpers use it.
        /// </summary>
        public IRibbonUI ribbonInstance
        {
            get { return ribbon; }
        }
    }
}
