/*
 * Sends Domino REST calls with HttpWebRequest, building Basic-authenticated JSON requests and
 * turning replies into objects with DataContractJsonSerializer. A GET runs through
 * GetRestResponseFromURL, which calls CreateRestRequest and then MakeRestRequest; getRestData and
 * getDelegateInfo put Deserialize on top of that. UserAccount supplies the user name, password and
 * server, and GlobalClass holds a TLS 1.2 flag and a REST error flag that MakeRestRequest sets and
 * the retry loop clears. Failures end in one of three ways: an error dialog, a cleared password
 * with an ArgumentException for bad logins, or a null result.
 */
using System.Text;
using System.Net;
using System.Runtime.Serialization.Json;
using System.IO;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Web;

namespace DominoAddin
{
    class DominoRestServices
    {
        /// <summary>
        /// Conduct a Synchronous Rest call.
        /// </summary>
        public static HttpWebResponse GetRestResponseFromURL(string requestURL, string pw, bool overrideProtocolErrorhandler = false, string type = "GET")
        {
            HttpWebResponse response = null;
            // If useTLS12 starts false this loop makes at most two attempts: the first secure
            // channel failure switches to TLS 1.2 and retries, and the second one breaks out.
            // Success breaks, and every other WebException is thrown.
            while (true)
            {
                response = null;
                try
                {
                    HttpWebRequest request = DominoRestServices.CreateRestRequest(requestURL, pw, type);
                    response = DominoRestServices.MakeRestRequest(request, overrideProtocolErrorhandler);
                    break;
                }
                catch (WebException e)
                {
                    // MakeRestRequest sets the REST error flag and rethrows this status so that
                    // this loop can clear the flag and retry with TLS 1.2.
                    if (e.Status == WebExceptionStatus.SecureChannelFailure)
                    {
                        if (!GlobalClass.useTLS12)
                        {
                            GlobalClass.useTLS12 = true;
                            GlobalClass.clearRestError();
                            continue;
                        }
                        // TLS 1.2 was already on, so the method gives up and returns null instead
                        // of throwing.
                        break;
                    }
                    // With the override set, the original WebException reaches the caller;
                    // getDelegateInfo depends on this to log the server reply.
                    if (overrideProtocolErrorhandler)
                    {
                        throw;
                    }
                    throw new ArgumentException("Web exception attempting to connect to server.", "GetRestResponseFromURL");
                }
            }
            return response;
        }

        /// <summary>
        /// Setup a Rest Request e.g. headers, header auth tokens, etc.
        /// </summary>
        /// <param name="requestURL">Requested REST URL.</param>
        /// <returns>HttpWebRequest.</returns>
        public static HttpWebRequest CreateRestRequest(string requestURL)
        {
            return CreateRestRequest(requestURL, null, "GET");
        }


        /// <summary>
        /// Setup a Rest Request e.g. headers, header auth tokens, etc.
        /// </summary>
        /// <param name="requestURL">Requested REST URL.</param>
        /// <param name="pw">Password to access Domino.</param>
        /// <param name="method">HTTP method: GET, POST, PUT, DELETE, or HEAD.</param>
        /// <returns>HttpWebRequest.</returns>
        public static HttpWebRequest CreateRestRequest(string requestURL, string pw, string method = "GET")
        {
            // The trace always says GET, whatever method is passed.
            TraceMsg.REST("CreateRestRequest GET url=" + requestURL);
            var request = WebRequest.Create(requestURL) as HttpWebRequest;
            request.Method = method;

            // A cancelled login aborts before any credentials are built or any network call is
            // made.
            if (UserAccount.loginCancelledByUser)
            {
                throw new Exception("Invalid password");
            }
            // The header is Basic auth over UTF-8 "user:password"; for example "user:pass" becomes
            // "Basic dXNlcjpwYXNz". A null pw means the stored UserAccount password is used.
            string cred = UserAccount.userName + ":";
            if (pw == null)
            {
                cred += UserAccount.password;
            }
            else
            {
                cred += pw;
            }
            var bytes = Encoding.UTF8.GetBytes(cred.ToCharArray());
            string base64 = "Basic " + Convert.ToBase64String(bytes);
            request.Headers["Authorization"] = base64;
            request.ContentType = "application/json";
            // The timeout is 60000 ms, or 60 seconds, and it covers getting the request stream and
            // the response.
            request.Timeout = 60000;
            return request;
        }



        /// <summary>
        /// Create a REST PUT request
        /// </summary>
        public static HttpWebRequest MakeRestPutRequest(string requestURL, string postData, string method = "PUT", bool overrideErrorHandler = false)
        {
            TraceMsg.REST("CreateRestPutRequest " + method + " url=" + requestURL);
            TraceMsg.REST("postData: " + postData);

            // The one-argument overload uses the stored password and sets GET, so the method is
            // overwritten on the next line.
            HttpWebRequest request = CreateRestRequest(requestURL);
            request.Method = method;

            byte[] data = Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/json";
            request.KeepAlive = true;
            // HttpWebRequest needs ContentLength set before the body is written to the request
            // stream.
            request.ContentLength = data.Length;

            Stream putStream = request.GetRequestStream();
            putStream.Write(data, 0, data.Length);
            putStream.Close();

            // Check for errors
            try
            {
                // The response is only fetched so that HTTP errors come to the surface, and it is
                // disposed at once; the caller gets back a request that has already been sent.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                }
            }
            catch (WebException e)
            {
                TraceMsg.Error(e);
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    // A 401 means the password was rejected, so it is cleared and the caller gets
                    // an ArgumentException.
                    if (((HttpWebResponse)e.Response).StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        /// Bad password.
                        UserAccount.ClearPassword();
                        throw new ArgumentException("Invalid Password", "password get");
                    }
                    else
                    {
                        // With the override, any other protocol error is rethrown as the original
                        // WebException, and no dialog is shown.
                        if (overrideErrorHandler)
                        {
                            throw e;
                        }

                        // Trust not yet established.
                        string msg = e.Message;
                        TraceMsg.Error(msg);
                        ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                        throw new ArgumentException("error", "GetResponse");
                    }
                }
                else if (e.Status.Equals(WebExceptionStatus.Timeout))
                {
                    string msg = string.Format(ThisAddIn.tr("TimeoutPrompt"), e.Status.ToString());
                    TraceMsg.Error(msg);
                    ThisAddIn.MessageBoxError(msg);
                    throw new ArgumentException("Timeout", "GetResponse");
                }
                else
                {
                    string msg = e.Status.ToString();
                    TraceMsg.Error(msg);
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                    throw new ArgumentException("error", "GetResponse");
                }
            }
            catch (Exception e)
            {
                TraceMsg.Error(e);
            }
            return request;
        }

        /// <summary>
        /// True when the reply is JSON, whatever parameters (such as a charset) its type names.
        /// </summary>
        internal static bool IsJson(HttpWebResponse response)
        {
            // For "application/json; charset=utf-8", splitting on ';' and trimming leaves
            // "application/json", which matches.
            return response.ContentType.Split(';')[0].Trim() == "application/json";
        }

        internal static HttpWebResponse MakeRestRequest(HttpWebRequest request, bool overrideProtocolErrorhandler = false)
        {
            HttpWebResponse response = null;
            TraceMsg.REST("MakeRestRequest");

            // When GlobalClass says to skip, no request is sent and null is returned; callers
            // treat null as no data.
            if (GlobalClass.skipRestCall())
            {
                return response;
            }
            try
            {
                Stopwatch sw = new Stopwatch();
                // After a secure channel failure the request is retried with TLS 1.2, never SSL 3.0.
                if (GlobalClass.useTLS12)
                {
                    // ServicePointManager settings apply to the whole process, so once the flag is
                    // set, every later connection uses TLS 1.2.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(SharedRibbon.ValidateRemoteCertificate);
                sw.Start();
                response = request.GetResponse() as HttpWebResponse;
                // DELETE replies are exempt. Any other reply that isn't JSON is closed and turned
                // into an "Invalid password" exception, which the general catch below maps to a
                // cleared password.
                if(!IsJson(response) && request.Method != "DELETE")
                {
                    response.Close();
                    throw new Exception("Invalid password");
                }
                sw.Stop();
                TraceMsg.Verbose("GetResponse took " + sw.Elapsed.ToString() + "ms.");
            }
            catch (WebException e)
            {
                TraceMsg.Error(e.Message);
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    // Trust not yet established.
                    string msg = e.Status.ToString() + ": " + e.ToString();
                    TraceMsg.Error(msg);
                    // The override skips the 401 handling, so the caller sees the raw protocol
                    // error, including unauthorized replies.
                    if (overrideProtocolErrorhandler)
                    {
                        GlobalClass.setRestError();
                        throw e;
                    } 
                    else if (((HttpWebResponse)e.Response).StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        /// Bad password.
                        UserAccount.ClearPassword();
                        throw new ArgumentException("Invalid Password", "password get");
                    }
                    
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                    // This path returns null without setting the REST error flag, unlike the
                    // timeout and other-status paths.
                    return response;
                }
                else if (e.Status.Equals(WebExceptionStatus.Timeout))
                {
                    string msg = string.Format(ThisAddIn.tr("TimeoutPrompt"), e.Status.ToString());
                    TraceMsg.Error(msg);
                    ThisAddIn.MessageBoxError(msg);
                }
                else if(e.Status == WebExceptionStatus.SecureChannelFailure)
                {
                    // The flag is set before rethrowing; GetRestResponseFromURL clears it if it
                    // retries with TLS 1.2.
                    GlobalClass.setRestError();
                    throw e;
                }
                else
                {
                    string msg = e.Status.ToString() + ": " + e.ToString();
                    TraceMsg.Error(msg);
                    ThisAddIn.MessageBoxError(ThisAddIn.tr("TrustFailureError"));
                }
                // Only the timeout and unrecognised-status branches reach this point, and both
                // then return null.
                GlobalClass.setRestError();
            }
            catch (Exception e)
            {
                TraceMsg.Error(e);
                // The check matches the non-JSON "Invalid password" thrown above, and also any
                // other message that contains "Invalid".
                if (e.Message.Contains("Invalid"))
                {
                    // No good login.
                    UserAccount.ClearPassword();
                    throw new ArgumentException("Invalid Password", "password get");
                }
                GlobalClass.setRestError();
            }
            return response;
        }

        /// <summary>
        /// Deserialize <c>response</c> to <c>T</c>.
        /// </summary>
        public static T Deserialize<T>(HttpWebResponse response) where T : class
        {
            if (response != null)
            {
                // Deserialize takes ownership of the response and disposes it even when it throws
                // for a non-OK status.
                using (response)
                {
                    // Only 200 counts as success, so a 201 or 204 reply throws here.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception(string.Format(
                        "Server error (HTTP {0}: {1}).",
                        response.StatusCode,
                        response.StatusDescription));
                    }
                    var jsonSerializer = new DataContractJsonSerializer(typeof(T));
                    T objResponse = jsonSerializer.ReadObject(response.GetResponseStream()) as T;
                    return objResponse;
                }
            }
            return null;
        }


        /// <summary>
        /// GetRestData - GET a Domino REST API and return the Deserialized HTTP response.
        /// </summary>
        public static T getRestData<T>(string url) where T : class
        {
            var ret_object = default(T);
            // The "disabled" URL is refused outside the try block, so this ArgumentException
            // reaches the caller and is not turned into null.
            if (url == "disabled")
            {
                throw new ArgumentException("disabled");
            }
            try
            {
                HttpWebResponse response = null;
                // A null response, from a skipped call or a failed TLS retry, leaves ret_object at
                // its default of null.
                using (response = DominoRestServices.GetRestResponseFromURL(url, null))
                {
                    if (response != null)
                    {
                        ret_object = DominoRestServices.Deserialize<T>(response);
                    }
                }
                return ret_object;
            }
            catch (Exception e)
            {
                TraceMsg.Error("getRestData: url = " + url + " - " + e.ToString());
                return null;
            }
        }

        public static string Serialize<T>(T jsonObj) where T : class
        {
            string str = null;
            // A null object serializes to a null string, not to "null".
            if (jsonObj != null)
            {
                MemoryStream stream = null;
                try
                {
                    stream = new MemoryStream();
                    var jsonSerializer = new DataContractJsonSerializer(typeof(T));
                    jsonSerializer.WriteObject(stream, jsonObj);
                    // The stream is rewound because WriteObject leaves the position at the end,
                    // and the reader would otherwise read nothing.
                    stream.Position = 0;
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        str = reader.ReadToEnd();
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
            }
            return (str);
        }

        internal static string getAccessVerificationUrl(string who)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GlobalClass.HTTP_PROTOCOL);
            sb.Append(UserAccount.dominoServer);
            sb.Append("/api/mail/access?owner=");
            // UrlEncode writes spaces as '+', which are changed to "%20" here; for example "Sales
            // Team" becomes "Sales%20Team". A literal plus is already encoded as "%2B" and is not
            // touched.
            sb.Append(HttpUtility.UrlEncode(who).Replace("+", "%20"));
            return sb.ToString();
        }

        internal static DelegateInfo.DelegateAccess getDelegateInfo(string who)
        {
            string url = getAccessVerificationUrl(who);
            try
            {
                HttpWebResponse response = null;
                // The override lets protocol errors arrive as WebException, so the server's reply
                // can be logged by logExceptionResponse.
                using (response = DominoRestServices.GetRestResponseFromURL(url, null, true))
                {
                    // A null response or any status other than OK falls through and returns null.
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        return DominoRestServices.Deserialize<DelegateInfo.DelegateAccess>(response);
                    }
                }
            }
            catch (WebException e)
            {
                TraceMsg.Error("Setting up delegate: Exception caught: " + e.ToString());
                DelegateAccessAnothersAccountForm.logExceptionResponse(e);
            }
            catch (Exception e)
            {
                TraceMsg.Error("Access another's account: access test returns " + e.ToString());
            }
            return null;
        }
    }
}
