/*
 * Main class of the Outlook add-in. Startup leaves it idle unless the profile has a Domino server;
 * otherwise it sets registry flags, reads the password on the UI thread, starts the background
 * REST thread and attaches handlers for new windows and sending. Each new window's wrapper stays
 * in a static list until that window closes, and an encrypted-mail placeholder opened there is
 * filled with MIME from the server. Mail or meetings sent as another account without the needed
 * delegate rights are cancelled. Static helpers cover strings, message boxes, dialogs, base64
 * text, security headers and an Outlook restart at shutdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DominoAddin
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Prefix of named MAPI properties in the internet-headers property set; appending a header
        /// name, as AddEncryptSignProperties does, addresses that header of the mail.
        /// </summary>
        private const string INTERNET_HEADER = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

        /// <summary>
        /// Set once in ThisAddIn_Startup; false there means no window or send handlers are
        /// attached.
        /// </summary>
        internal static bool m_DominoAddinShouldRun = false;
        /// <summary>
        /// Null until Office asks for the ribbon; the placeholder handling in
        /// Inspectors_NewInspector calls through it, and a null there ends in that method's catch.
        /// </summary>
        internal static SharedRibbon sr = null;

        private static ResourceManager m_strings = new ResourceManager("DominoAddin.Strings", typeof(ThisAddIn).Assembly);
        /// <summary>
        /// Set only by markForAutoRestart and read only in ThisAddIn_Shutdown.
        /// </summary>
        private static bool m_autoRestart = false;

        // The open windows; each is kept until it closes so its item events stay subscribed.
        private static List<OutlookInspector> m_Inspectors = new List<OutlookInspector>();

        internal static Outlook.Application GetApplication
        {
            get { return Globals.ThisAddIn.Application; }
        }

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // The add-in runs only in a profile with a Domino account.
            try
            {
                // A null server name throws here and is caught like any other failure, so the
                // add-in stays idle.
                m_DominoAddinShouldRun = UserAccount.dominoServer.Length > 0;
            }
            catch (Exception ex)
            {
                TraceMsg.Error(ex);
                m_DominoAddinShouldRun = false;
            }
            if (!m_DominoAddinShouldRun)
            {
                TraceMsg.info("No Domino account in this profile, the add-in stays idle");
                return;
            }

            UserAccount.SetDisableTNEFreg();
            UserAccount.SetDontDisableFlag();
            UserAccount.SetCopyAsTableHTMLSettingFlag();
            UserAccount.SetUseNotesForBrowserPluginForwardFlag();
            UserAccount.enableFolderTracking();

            // Log in here, on the UI thread, so a password prompt never comes from the background.
            string pw = UserAccount.password;

            GlobalClass.RunBackgroundRESTThread();

            Application.Inspectors.NewInspector += new Outlook.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
            Application.ItemSend += new Outlook.ApplicationEvents_11_ItemSendEventHandler(Application_ItemSend);
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            if (m_autoRestart)
            {
                try
                {
                    // The quotes keep a PRF path with spaces as one argument; the new Outlook
                    // process is started while this one is shutting down.
                    Process.Start("outlook.exe", "/importprf \"" + DelegateAccessAnothersAccountForm.getPRFFilePathName() + "\"");
                }
                catch (Exception ex)
                {
                    TraceMsg.Error(ex);
                }
            }
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            sr = new SharedRibbon(Application);
            return sr;
        }

        private void Inspectors_NewInspector(Outlook.Inspector Inspector)
        {
            OutlookInspector window = new OutlookInspector(Inspector);
            window.Close += new EventHandler(Window_Close);
            m_Inspectors.Add(window);

            // An encrypted mail arrives as a placeholder whose link names the message on the
            // server; the server hands out its MIME, which fills the mail.
            Outlook.MailItem mail = Inspector.CurrentItem as Outlook.MailItem;
            // The marker is matched anywhere in the plain-text body; windows for non-mail items,
            // and mails without a body, are left alone.
            if (mail != null && mail.Body != null && mail.Body.Contains("dominoencryptedemail"))
            {
                try
                {
                    // This runs on Outlook's thread and blocks until the reply arrives or the
                    // request fails.
                    HttpWebRequest request = DominoRestServices.CreateRestRequest(sr.CreateURL(sr.ExtractURI(mail.Body)));
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        // The whole reply is read as text; messageExtractMIME pulls the MIME out
                        // of it and convertMimeToMailItem writes it into the open mail.
                        Mime.convertMimeToMailItem(Mime.messageExtractMIME(reader.ReadToEnd()), mail);
                    }
                }
                catch (Exception ex)
                {
                    TraceMsg.Error(ex);
                }
            }
        }

        private void Window_Close(object sender, EventArgs e)
        {
            // The sender is the wrapper that raised Close, the object added in
            // Inspectors_NewInspector, so its list entry is dropped.
            m_Inspectors.Remove((OutlookInspector)sender);
        }

        // Sending as another account needs the right to create items in that mailbox, and for a
        // mail, access to its mail and not only its calendar.
        private void Application_ItemSend(object Item, ref bool Cancel)
        {
            // Items other than mail and meetings, and items SharedRibbon.SendingAsMyself accepts,
            // pass unchecked.
            if (!(Item is Outlook.MailItem || Item is Outlook.MeetingItem) || SharedRibbon.SendingAsMyself(Item))
            {
                return;
            }

            string sender = ((dynamic)Item).SendUsingAccount.CurrentUser.Address;
            DelegateInfo.DelegateAccess access = OutlookInspector.getDelegateAccessInfo(sender);
            // Example: access with create true and what other than MAIL lets a meeting through but
            // stops a mail; a null access or create false stops both.
            if (access == null || !access.create || (Item is Outlook.MailItem && access.what != DelegateInfo.MAIL))
            {
                if (Item is Outlook.MailItem)
                {
                    OutlookInspector.warnAboutSendersIdentity((Outlook.MailItem)Item);
                }
                else
                {
                    OutlookInspector.warnAboutSendersIdentity((Outlook.MeetingItem)Item);
                }
                Cancel = true;
            }
        }

        /// <summary>
        /// Looks the key up for the current UI culture; ResourceManager gives null for a key it
        /// cannot find.
        /// </summary>
        internal static string tr(string key)
        {
            return m_strings.GetString(key);
        }

        internal static void MessageBoxError(string message, string caption = null)
        {
            ShowMessage(message, caption, MessageBoxIcon.Error);
        }

        internal static void MessageBoxInfo(string message, string caption = null)
        {
            ShowMessage(message, caption, MessageBoxIcon.Information);
        }

        internal static void MessageBoxExclamation(string message, string caption = null)
        {
            ShowMessage(message, caption, MessageBoxIcon.Exclamation);
        }

        // No box from the background thread or while errors are switched off; the text is
        // traced either way.
        private static void ShowMessage(string message, string caption, MessageBoxIcon icon)
        {
            TraceMsg.info("Message (" + icon + "): " + message);
            if (GlobalClass.isBGThread || !GlobalClass.showError)
            {
                return;
            }
            MessageBoxOptions options = GlobalClass.isRTLLocale ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : 0;
            MessageBox.Show(message, caption ?? tr("AddinName"), MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1, options);
        }

        internal static void setupDialogBox(Form form)
        {
            form.RightToLeft = GlobalClass.isRTLLocale ? RightToLeft.Yes : RightToLeft.No;
            // RightToLeftLayout mirrors the form only when RightToLeft is Yes, so both follow the
            // same locale flag.
            form.RightToLeftLayout = GlobalClass.isRTLLocale;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowInTaskbar = false;
        }

        internal static string Decode64(string text, string charset)
        {
            // Example: "SGk=" with "utf-8" gives "Hi"; an unknown charset or invalid base64
            // throws, and nothing here catches it.
            return Encoding.GetEncoding(charset).GetString(Convert.FromBase64String(text));
        }

        /// <summary>
        /// Turns the DominoSecurityFlags user property into the internet headers the server acts
        /// on. Returns false when the user cancels the Notes ID password prompt.
        /// </summary>
        internal static bool AddEncryptSignProperties(Outlook.MailItem mail)
        {
            Outlook.UserProperty flags = mail.UserProperties["DominoSecurityFlags"];
            // A missing property counts as no flags; the checks are substring matches, so
            // "encrypt,sign" sets both headers to "1".
            string value = flags == null ? "" : (string)flags.Value;
            bool encrypt = value.Contains("encrypt");
            bool sign = value.Contains("sign");

            string notesIdPassword = null;
            if (encrypt || sign)
            {
                try
                {
                    // An ArgumentException from the getter stands for the cancelled prompt;
                    // returning before any SetProperty leaves the mail's headers untouched.
                    notesIdPassword = UserAccount.notesIdPassword;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            // Both headers are written on every successful call, as "0" when the flag is absent,
            // so an earlier setting on the same mail is overwritten.
            mail.PropertyAccessor.SetProperty(INTERNET_HEADER + "X-IBM-ENCRYPT", encrypt ? "1" : "0");
            mail.PropertyAccessor.SetProperty(INTERNET_HEADER + "X-IBM-SIGN", sign ? "1" : "0");
            if (notesIdPassword != null)
            {
                mail.PropertyAccessor.SetProperty(INTERNET_HEADER + "X-IBM-NOTESIDPW", notesIdPassword);
            }
            else
            {
                // Without encrypt or sign no password is asked for, and a password header from an
                // earlier call is removed.
                mail.PropertyAccessor.DeleteProperty(INTERNET_HEADER + "X-IBM-NOTESIDPW");
            }
            return true;
        }

        // Outlook restarts when the add-in shuts down, importing the profile file written for
        // another person's account.
        internal static void markForAutoRestart()
        {
            m_autoRestart = true;
        }
    }
}
