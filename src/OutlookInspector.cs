/*
 * Wraps one Outlook inspector window and hooks the mail or appointment it shows until the window
 * closes. For appointments it removes repeated entries from Location and Resources and empties the
 * body when the meeting is cancelled. For mail it watches the sending account and refreshes the
 * MailSign and MailEncrypt ribbon controls when that account changes. The constructor subscribes
 * the handlers, and the close handler removes the same ones before raising Close. Static helpers
 * build sender warnings and cache delegate access in a dictionary shared by every instance.
 */
namespace DominoAddin
{
    using Microsoft.Office.Interop.Outlook;
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal class OutlookInspector
    {
        private Inspector m_Window;
        private MailItem m_Mail;
        private AppointmentItem m_Appointment;
        /// <summary>
        /// The sending address last seen by mailPropChangeHandler. It starts null, so the first
        /// SendUsingAccount change always refreshes the controls.
        /// </summary>
        private string lastAddress;
        /// <summary>
        /// Static, so every inspector shares one cache keyed by the who string; entries are only
        /// replaced, never removed.
        /// </summary>
        private static Dictionary<string, DelegateInfo.DelegateAccess> accessCache = new Dictionary<string, DelegateInfo.DelegateAccess>();
        /// <summary>
        /// Compared exactly and case-sensitively with the property name Outlook passes to
        /// PropertyChange.
        /// </summary>
        private static string LOC = "Location";
        private static string RES = "Resources";
        private static string MEETINGSTATUS = "MeetingStatus";

        public event EventHandler Close;

        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        public OutlookInspector(Inspector inspector)
        {
            m_Window = inspector;
            // Each as cast leaves its field null when the item is another type, and the null
            // checks below decide which handlers are attached.
            m_Mail = inspector.CurrentItem as MailItem;
            m_Appointment = inspector.CurrentItem as AppointmentItem;
            if (m_Mail != null)
            {
                m_Mail.PropertyChange += new ItemEvents_10_PropertyChangeEventHandler(mailPropChangeHandler);
            }
            if (m_Appointment != null)
            {
                m_Appointment.PropertyChange += new ItemEvents_10_PropertyChangeEventHandler(meetingPropChangeHandler);
                // The appointment also feeds the add-in's shared PropChangeHandler; the close
                // handler removes this same subscription.
                m_Appointment.PropertyChange += new ItemEvents_10_PropertyChangeEventHandler(ThisAddIn.sr.PropChangeHandler);
            }
            ((InspectorEvents_10_Event)m_Window).Close += new InspectorEvents_10_CloseEventHandler(OutlookInspectorWindow_Close);
        }

        /// <summary>
        /// Unsubscribes the item and window events and tells the owner that the window is gone.
        /// </summary>
        private void OutlookInspectorWindow_Close()
        {
            if (m_Mail != null)
            {
                // A newly created delegate still removes the earlier one, because delegate
                // equality compares the target and the method.
                m_Mail.PropertyChange -= new ItemEvents_10_PropertyChangeEventHandler(mailPropChangeHandler);
            }
            if (m_Appointment != null)
            {
                m_Appointment.PropertyChange -= new ItemEvents_10_PropertyChangeEventHandler(meetingPropChangeHandler);
                m_Appointment.PropertyChange -= new ItemEvents_10_PropertyChangeEventHandler(ThisAddIn.sr.PropChangeHandler);
            }
            ((InspectorEvents_10_Event)m_Window).Close -= new InspectorEvents_10_CloseEventHandler(OutlookInspectorWindow_Close);
            // Close is raised only after every item and window handler is detached.
            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Splits on ';', trims each piece, keeps the first occurrence of each exactly matching
        /// piece in order, and rejoins with "; ". For "Room1;Room2; Room1" the pieces are Room1,
        /// Room2, Room1; the builder holds "Room1; Room2; ", and cutting at the last ';' gives
        /// "Room1; Room2".
        /// </summary>
        private string removeDuplicate(string propVal)
        {
            // if it is empty or null string, return empty string
            if (propVal == null || propVal.Trim().Length == 0) {
                return "";
            }

            // split the location by ';'
            string[] inputTokens = propVal.Split(new char[] { ';' });
            List<string> pieces = new List<string>();
            foreach (string inputToken in inputTokens) {
                pieces.Add(inputToken.Trim());
            }

            // using a dictionary to remove duplicates
            Dictionary<string, int> hashset = new Dictionary<string, int>();
            StringBuilder sb = new StringBuilder();

            // add it to the set if it does not exist already in the set
            foreach (string piece in pieces) {
                if (!hashset.ContainsKey(piece)) {
                    hashset.Add(piece, 0);
                    sb.Append(piece);
                    sb.Append("; ");
                }
            }
            // remove the trailing ";" if applicable
            string uniqLocations = sb.ToString();
            // Past the empty check at least one piece is appended with "; ", so a ';' is always
            // found here and Substring gets a valid length.
            int lastSemiColon = uniqLocations.LastIndexOf(";");
            uniqLocations = uniqLocations.Substring(0, lastSemiColon);
            return uniqLocations;
        }

        // helper to remove Duplicate locations from calendar entries
        private void meetingPropChangeHandler(string propName)
        {
            // Works on the item in the active inspector rather than on m_Appointment. Null names
            // and every property other than Location, Resources and MeetingStatus are ignored.
            if (propName == null) {
                return;
            }

            if (! (propName.Equals(LOC) || propName.Equals(RES) || propName.Equals(MEETINGSTATUS))) {
                return;
            }

            Inspector activeInspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (activeInspector == null) {
                return;
            }

            // do we have a meeting item?
            AppointmentItem appointment = activeInspector.CurrentItem as AppointmentItem;
            if (appointment != null)
            {
                if (propName.Equals(LOC))
                {
                    // Running removeDuplicate again on a result such as "Room1; Room2" returns it
                    // unchanged.
                    appointment.Location = this.removeDuplicate(appointment.Location);                     
                }
                else if (propName.Equals(RES))
                {
                    appointment.Resources = this.removeDuplicate(appointment.Resources);                   
                }
                else if (propName.Equals(MEETINGSTATUS))
                {
                    if (appointment.MeetingStatus == OlMeetingStatus.olMeetingCanceled ) {
                        appointment.Body = "";
                    }
                }
            }
        }

        // helper to detect the change of the sender of an email
        private void mailPropChangeHandler(string propName)
        {
            // no need to continue if the change isn't for the Sender
            if (!propName.Equals("SendUsingAccount"))
            {
                return;
            }

            // Like the meeting handler, this reads the active inspector's item, not m_Mail.
            Inspector activeInspector = Globals.ThisAddIn.Application.ActiveInspector();
            if (activeInspector == null)
            {
                return;
            }

            // is it a mail?
            MailItem mail = activeInspector.CurrentItem as MailItem;
            if (mail != null)
            {
                // has the sender already been saved?
                if (!mail.SendUsingAccount.CurrentUser.Address.Equals(this.lastAddress))
                {
                    // save the new sender, and refresh the buttons
                    this.lastAddress = mail.SendUsingAccount.CurrentUser.Address;
                    // lastAddress is updated before the two controls are invalidated, so a
                    // repeated event for the same address does nothing more.
                    ThisAddIn.sr.ribbonInstance.InvalidateControl("MailSign");
                    ThisAddIn.sr.ribbonInstance.InvalidateControl("MailEncrypt");
                }
            }
        }

        /// <summary>
        /// Returns the first session account whose current user address equals addr by exact,
        /// case-sensitive comparison, or null when none matches.
        /// </summary>
        private static Account getAccountByAddr(string addr)
        {
            foreach (Account account in Globals.ThisAddIn.Application.Session.Accounts)
            {
                if (account.CurrentUser.Address.Equals(addr))
                {
                    return account;
                }
            }
            return null;
        }

        private void RaiseInvalidateControl(string controlID)
        {
            if (this.InvalidateControl != null)
            {
                this.InvalidateControl(this, new InvalidateEventArgs(controlID));
            }
        }

        /// <summary>
        /// Fills localized tr templates to say the meeting's sending address is not allowed. A
        /// second sentence naming an allowed address is added only when the session user's address
        /// matches an account. The text is shown in an exclamation message box.
        /// </summary>
        internal static void warnAboutSendersIdentity(MeetingItem meeting)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string address = Globals.ThisAddIn.Application.Session.CurrentUser.Address;
            Account accountByAddr = getAccountByAddr(address);
            stringBuilder.Append(string.Format(ThisAddIn.tr("YouAreNotAllowed"), ThisAddIn.tr("createAndSend"), ThisAddIn.tr("MeetingReqAndResp"), meeting.SendUsingAccount.CurrentUser.Address));
            if (accountByAddr != null)
            {
                stringBuilder.Append(' ');
                stringBuilder.Append(string.Format(ThisAddIn.tr("YouAreAllowed"), ThisAddIn.tr("createAndSend"), ThisAddIn.tr("MeetingReqAndResp"), accountByAddr.CurrentUser.Address));
            }
            ThisAddIn.MessageBoxExclamation(stringBuilder.ToString());
        }

        /// <summary>
        /// Same as the meeting overload, but with the Email wording and the mail's sending address.
        /// </summary>
        internal static void warnAboutSendersIdentity(MailItem mail)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string address = Globals.ThisAddIn.Application.Session.CurrentUser.Address;
            Account accountByAddr = getAccountByAddr(address);
            stringBuilder.Append(string.Format(ThisAddIn.tr("YouAreNotAllowed"), ThisAddIn.tr("createAndSend"), ThisAddIn.tr("Email"), mail.SendUsingAccount.CurrentUser.Address));
            if (accountByAddr != null)
            {
                stringBuilder.Append(' ');
                stringBuilder.Append(string.Format(ThisAddIn.tr("YouAreAllowed"), ThisAddIn.tr("createAndSend"), ThisAddIn.tr("Email"), accountByAddr.CurrentUser.Address));
            }
            ThisAddIn.MessageBoxExclamation(stringBuilder.ToString());
        }

        /// <summary>
        /// Fetches access for who when it is not cached or when refresh is true, and stores only
        /// non-null results. A failed fetch on refresh keeps and returns the older entry. With
        /// nothing cached and a null fetch, the method returns null.
        /// </summary>
        internal static DelegateInfo.DelegateAccess getDelegateAccessInfo(string who, bool refresh = false)
        {
            if (!accessCache.ContainsKey(who) || refresh)
            {
                DelegateInfo.DelegateAccess delegateInfo = DominoRestServices.getDelegateInfo(who);
                if (delegateInfo != null)
                {
                    accessCache[who] = delegateInfo;
                }
            }
            if (accessCache.ContainsKey(who))
            {
                DelegateInfo.DelegateAccess access;
                accessCache.TryGetValue(who, out access);
                return access;
            }
            return null;
        }

        internal Inspector Window
        {
            get
            {
                return this.m_Window;
            }
        }

        /// <summary>
        /// Carries the ID of the control to invalidate; it is set once in the constructor and is
        /// read-only afterwards.
        /// </summary>
        public class InvalidateEventArgs : EventArgs
        {
            private string m_ControlID;

            public InvalidateEventArgs(string controlID)
            {
                m_ControlID = controlID;
            }

            public string ControlID
            {
                get
                {
                    return m_ControlID;
                }
            }
        }
    }
}
