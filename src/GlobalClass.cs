/*
 * Holds process-wide settings and cached REST results as static state shared by every thread.
 * Integer settings are read lazily from the registry under UserAccount.configSettingsKey, with the
 * UNINITIALIZED sentinel or null marking a value not yet loaded. RefreshRESTRequests resets some
 * of these caches and starts a thread that runs BGRESTRequests. That method reads each lazy
 * property so its getter fetches and stores the data, and records its thread id so isBGThread is
 * true only during that run. skipRestCall, setRestError and clearRestError form a timed back-off
 * for REST calls.
 */
using System;
using System.Threading;

using Microsoft.Win32;

using System.Globalization;

namespace DominoAddin
{
    public static class GlobalClass
    {
        /// <summary>
        /// Sentinel for int caches that are not yet loaded; a stored value that is itself -99 is
        /// treated as unloaded and read again on every access.
        /// </summary>
        public const int UNINITIALIZED = -99;

        /// <summary>
        /// Zero means no BGRESTRequests run is recording its id.
        /// </summary>
        static int m_bgThreadID = 0;

        public static int bgThreadID
        {
            get
            {
                return m_bgThreadID;

            } //end get

            set
            {
                m_bgThreadID = value;

            } //end set

        } //end bgThreadID

        static OOOResponse m_oooResponse = null;        
        /// <summary>
        /// Left at DateTime.MinValue until first set, so the first oooResponse read always fetches.
        /// </summary>
        static DateTime m_oooResponseTime;
        static int m_oooResponseCacheTimeout = UNINITIALIZED;

        static QuotaResponse m_quotaResponse = null;
        static int m_numItemsinTrash = UNINITIALIZED;

        static string m_HTTP_PROTOCOL = null;

        /// <summary>
        /// Only stored and returned here; nothing in this class reads it.
        /// </summary>
        static bool m_showError = true;
        static DateTime m_LastRestError;
        static int m_RestRequestRetryTimeout = UNINITIALIZED;

        public static bool isRTLLocale
        {
            //Returns true if currently executing thread uses a right-to-left language
            get
            {
                return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
            }
        }

        static bool m_useTLS12 = false;

        public static bool useTLS12
        {
            get
            {
                return m_useTLS12;

            } //end get

            // Only traces the choice; nothing in this class acts on the flag.
            set
            {
                m_useTLS12 = value;

                if (value == true)
                {
                    TraceMsg.Verbose("Trying TLS 1.2");

                } //end if
                else
                {
                    TraceMsg.Verbose("Using TLS");
                } //end else

            } //end set

        } //end useTLS12

        public static int oooResponseCacheTimeout
        {
            get
            {
                // The value is read once and kept until RefreshRESTRequests resets the sentinel.
                // Registry.GetValue returns null when the key is missing and 20 when the value is
                // missing, so either case yields 20 seconds. The cast expects an integer value.
                if (m_oooResponseCacheTimeout == UNINITIALIZED)
                {
                    string keyName = UserAccount.configSettingsKey;

                    oooResponseCacheTimeout = (int)(Registry.GetValue(keyName, "OOOTimeout", 20) ?? 20);
                    
                } //end if
                
                return m_oooResponseCacheTimeout;

            } //end get

            set
            {
                m_oooResponseCacheTimeout = value;

            } //end set

        } //end oooResponseCacheTimeout

        public static int restRequestRetryTimeout
        {
            get
            {
                // Same lazy load as oooResponseCacheTimeout, with a default of 30 seconds.
                if (m_RestRequestRetryTimeout == UNINITIALIZED)
                {
                    string keyName = UserAccount.configSettingsKey;

                    restRequestRetryTimeout = (int)(Registry.GetValue(keyName, "RestRequestRetryTimeout", 30) ?? 30);

                } //end if

                return m_RestRequestRetryTimeout;

            } //end get

            set
            {
                m_RestRequestRetryTimeout = value;

            } //end set

        } //end restRequestRetryTimeout

        public static bool skipRestCall()
        {
            bool returnMe = false;

            // Back-off gate: true while less than restRequestRetryTimeout seconds have passed
            // since the last setRestError. With the default of 30, an error at 10:00:00 skips
            // calls until 10:00:30. A default (never set) m_LastRestError is DateTime.MinValue, so
            // this is false until the first error.
            if (m_LastRestError.AddSeconds(restRequestRetryTimeout) > DateTime.Now)
            {
                TraceMsg.Verbose("skipRestCall returned true");
                returnMe = true;

            } //end if

            return returnMe;

        } //end skipRestCall

        public static void setRestError()
        {
            DateTime restErrorTime = DateTime.Now;

            TraceMsg.Error("setRestError: " + restErrorTime.ToString());

            m_LastRestError = restErrorTime;

        } //end setRestError

        public static void clearRestError()
        {
            TraceMsg.Error("clearRestError: " + DateTime.Now.ToString());

            // Backdates the last error by exactly the timeout. With 30 seconds at 10:05:00 this
            // stores 10:04:30, and 10:04:30 + 30 is not later than now, so skipRestCall is false
            // at once.
            m_LastRestError = DateTime.Now.AddSeconds(restRequestRetryTimeout * (-1));
            
        } //end clearRestError

        public static bool isBGThread
        {
            get
            {
                int threadID = Thread.CurrentThread.ManagedThreadId;

                // Because bgThreadID is reset to 0 when BGRESTRequests ends, this is true only on
                // that thread and only while it runs.
                if (threadID == bgThreadID)
                {
                    return true;
                } //end if

                return false;

            } //end get

        } //end isBGThread

        public static bool showError
        {
            get
            {
                return m_showError;

            } //end get

            set
            {
                m_showError = value;

            } //end set

        } //end showError

        public static string HTTP_PROTOCOL
        {
            get
            {
                if (m_HTTP_PROTOCOL == null)
                {
                    string keyName = UserAccount.configSettingsKey;

                    string protocol = (string)Registry.GetValue(keyName, "HTTP_PROTOCOL", "");

                    if ((protocol != null) && protocol.Equals("http://"))
                    {
                        HTTP_PROTOCOL = "http://";

                    }//end if
                    else
                    {
                        HTTP_PROTOCOL = "https://";

                    }//end else

                }//end if

                return m_HTTP_PROTOCOL;

            } //end get

            set
            {
                TraceMsg.Verbose("HTTP Protocol set to " + value);

                m_HTTP_PROTOCOL = value;

            } //end set

        } //end HTTP_PROTOCOL

        /// <summary>
        /// Fixed value that ignores the registry, unlike HTTP_PROTOCOL.
        /// </summary>
        public static string HTTPS_PROTOCOL
        {
            get
            {
                return "https://";
            }

        } //end HTTPS_PROTOCOL

        public static OOOResponse ClearOOOResponse()
        {
            // Resets the existing object in place, so callers that already hold it see the cleared
            // fields too.
            if (m_oooResponse == null)
            {
                m_oooResponse = new OOOResponse();

            } //end if

            m_oooResponse.enabled = false;
            m_oooResponse.end = "";
            m_oooResponse.start = "";
            m_oooResponse.message = "";
            m_oooResponse.subject = "";
            m_oooResponse.sendToExternal = false;

            // Stamping the time makes checkCache treat the cleared response as fresh for
            // oooResponseCacheTimeout seconds.
            m_oooResponseTime = DateTime.Now;

            return m_oooResponse;

        } //end ClearOOOResponse
        
        static void checkCache()
        {
            // Refetches once the cached value is older than the timeout. With 20 seconds and a
            // stamp at 10:00:00, reads up to 10:00:20 return the cache and later reads fetch
            // again.
            if (m_oooResponseTime.AddSeconds(oooResponseCacheTimeout).CompareTo(DateTime.Now) < 0)
            {
                //time to refetch the current OOOResponse
                try
                {
                    string oooURL = UserAccount.oooURL;

                    // Assigning through the setter restamps the time and normalises the message.
                    oooResponse = DominoRestServices.getRestData<OOOResponse>(oooURL);

                } //end try
                catch (Exception ex)
                {
                    TraceMsg.Error(ex);

                    // After any failure callers see null until the next fetch. m_oooResponseTime
                    // is not restamped here, so every later read retries the fetch.
                    m_oooResponse = null;
                    
                } //end catch

            } //end if statement

        } //end checkCache

        public static OOOResponse oooResponse
        {
            get
            {
                // Every read can trigger a blocking REST fetch on the calling thread.
                checkCache();

                return m_oooResponse;
            }

            set
            {
                m_oooResponse = value;

                // The setter needs a non-null value, because message is dereferenced below.
                m_oooResponseTime = DateTime.Now;

                // "<default>" from the server is shown as an empty message.
                if ((m_oooResponse.message != null) && m_oooResponse.message.Equals("<default>"))
                {
                    m_oooResponse.message = "";

                } //end if
            }

        } //end oooResponse

        internal static int numItemsinTrash
        {
            get
            {
                // If the fetch throws, the field stays at -99, that value is returned, and the
                // next read tries again.
                if (m_numItemsinTrash == UNINITIALIZED)
                {
                    try
                    {
                        numItemsinTrash = SharedRibbon.getNumItemsInTrash();
                    }
                    catch (Exception ex)
                    {
                        TraceMsg.Error(ex);
                    }

                } //end if

                return m_numItemsinTrash;
            }

            set
            {
                m_numItemsinTrash = value;
            }

        }//end numItemsinTrash

        internal static QuotaResponse quotaResponse
        {
            get
            {
                // Fetched only while the field is null. A failed fetch leaves it null and is
                // retried on the next read. RefreshRESTRequests does not reset it.
                if (m_quotaResponse == null)
                {
                    try
                    {
                        quotaResponse = DominoRestServices.getRestData<QuotaResponse>(UserAccount.quotaURL);
                    } //end try
                    catch (Exception ex)
                    {
                        TraceMsg.Error(ex);
                    }

                } //end if

                return m_quotaResponse;
            } //end get

            set
            {
                m_quotaResponse = value;
            }

        } //end quotaResponse

        internal static void BGRESTRequests()
        {
            TraceMsg.Verbose("BGRESTRequests entering");

            // Set first so that code called below can test isBGThread.
            bgThreadID = Thread.CurrentThread.ManagedThreadId;

            RecentContactsClass.CreateRecentContactsFile();

            // These locals are unused. Each read exists to run a getter and fill its cache, in
            // this order.
            QuotaResponse qr = quotaResponse;

            UserAccount.SetFreeBusyURL();

            int numItems = numItemsinTrash;

            OOOResponse ooo = oooResponse;

            // pwURL and storedSitesInfo are read for what their getters do, and the values are
            // discarded.
            string pwURL = UserAccount.pwURL;

            string storedSites = UserAccount.storedSitesInfo;

            bgThreadID = 0;

            TraceMsg.Verbose("BGRESTRequests exiting");

        } //end BGRESTRequests

        internal static void RunBackgroundRESTThread()
        {
            TraceMsg.Verbose("Starting REST background thread");

            ThreadStart th = new ThreadStart(() =>
            {

                BGRESTRequests();

            });

            // Each call creates a new thread. It is a foreground thread by default.
            Thread bgThread = new Thread(th);

            bgThread.Start();

        } //end RunBackgroundRESTThread

        public static void RefreshRESTRequests()
        {
            // Forces the timeout to be reread from the registry. The cached OOO response is
            // refetched only when it is stale under the new timeout.
            m_oooResponseCacheTimeout = UNINITIALIZED;
            // Makes the background run fetch the trash count again.
            m_numItemsinTrash = UNINITIALIZED;
            UserAccount.pwURL = "";
            UserAccount.storedSitesInfo = "";
            UserAccount.freeBusyURL = "";

            RunBackgroundRESTThread();

        } //end RefreshRESTRequests
 
    } //end GlobalClass

} //end DominoAddin namespace
