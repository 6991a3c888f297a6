// Stand-in for the Domino mail server, used to run and test the add-in.
// Serves the REST API (/api/...), the mail file pages and the servlet calls the add-in makes,
// every answer computed from Data; PUT/POST/DELETE change it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Web;
using static DominoServer.Json;

namespace DominoServer
{
    public class Server : IDisposable
    {
        HttpListener listener;

        public Server(string dataFile, string uploadsFolder = null)
        {
            dataFile = Path.GetFullPath(dataFile);
            Data = Data.Load(dataFile);
            UploadsFolder = uploadsFolder ?? Path.Combine(Path.GetDirectoryName(dataFile), "uploads");
        }

        /// <summary>The live state; take Data.Lock while reading it from a test.</summary>
        public Data Data { get; private set; }

        /// <summary>Where POST /traveler/?action=upload stores its files (created on first upload).</summary>
        public string UploadsFolder { get; private set; }

        public int Port { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Start(int port)
        {
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            var l = listener;
            new Thread(() => Loop(l)) { IsBackground = true, Name = "DominoServer" }.Start();
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        void Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        class Reply
        {
            public int Status = 200;
            public string Type;
            public byte[] Body = new byte[0];
            public string Range;
        }

        void Handle(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                lock (Data.Lock)
                {
                    reply = Route(context.Request);
                }
            }
            catch (Exception e)
            {
                reply = Error(500, e.Message);
            }
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.StatusDescription = HttpWorkerRequest.GetStatusDescription(reply.Status);
                if (reply.Type != null)
                {
                    response.ContentType = reply.Type;
                }
                if (reply.Range != null)
                {
                    response.AddHeader("Content-Range", reply.Range);
                }
                if (reply.Status == 401)
                {
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"stand-in\"");
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to tell it.
            }
        }

        static Reply Send(object json)
        {
            return new Reply { Type = "application/json", Body = Encoding.UTF8.GetBytes(Write(json)) };
        }

        static Reply Error(int status, string text = null)
        {
            var reply = Send(Obj("code", status, "text", text ?? HttpWorkerRequest.GetStatusDescription(status)));
            reply.Status = status;
            return reply;
        }

        static Reply Ok()
        {
            return new Reply();
        }

        /// <summary>405 unless the method is one of those given; null when it is.</summary>
        static Reply Only(HttpListenerRequest request, params string[] methods)
        {
            return methods.Contains(request.HttpMethod) ? null : Error(405);
        }

        static object Link(string rel, string href)
        {
            return Obj("rel", rel, "href", href);
        }

        static int Number(string text, int fallback)
        {
            int n;
            return int.TryParse(text, out n) ? n : fallback;
        }

        static T Read<T>(HttpListenerRequest request) where T : class
        {
            try
            {
                return new DataContractJsonSerializer(typeof(T)).ReadObject(request.InputStream) as T;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This stub accepts only Basic credentials, compared with a plain-text password from the
        /// data file; a real Domino server checks the hashed Internet password in its directory and
        /// can also be set up for session cookies.
        /// </summary>
        User Authenticate(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = credentials.IndexOf(':');
            User user = colon < 0 ? null : Data.FindUser(credentials.Substring(0, colon));
            return user != null && user.Password == credentials.Substring(colon + 1) ? user : null;
        }

        Reply Route(HttpListenerRequest request)
        {
            // The raw URL keeps %2f in names, so the path is split before anything is decoded.
            string raw = request.RawUrl;
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            NameValueCollection args = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
            User caller = Authenticate(request);
            if (caller == null)
            {
                return Error(401);
            }
            switch (path.TrimEnd('/'))
            {
                case "/api":
                    return Only(request, "GET") ?? Send(Obj("services", new[]
                    {
                        Obj("name", "Mail", "enabled", true, "version", "1.0", "href", "/api/mail"),
                        Obj("name", "FreeBusy", "enabled", true, "version", "1.0", "href", "/api/freebusy"),
                        Obj("name", "Core", "enabled", true, "version", "1.0", "href", "/api/core"),
                    }));
                case "/api/mail":
                    return Only(request, "GET") ?? Mailboxes(args["owner"] == null ? caller : Data.FindUser(args["owner"]));
                case "/api/mail/access":
                    return Only(request, "GET") ?? AccessOf(Data.FindUser(args["owner"]), caller);
                case "/api/freebusy":
                    return Only(request, "GET") ?? Send(Obj("links", new[]
                    {
                        Link("freerooms", "/api/freebusy/freerooms"),
                        Link("directories", "/api/freebusy/directories"),
                    }));
                case "/api/freebusy/directories":
                    return Only(request, "GET") ?? Send(Obj("directories", Data.Directories.Select(d => Obj(
                        "displayName", d.DisplayName,
                        "links", new[] { Link("sites", "/api/freebusy/sites?directory=" + Uri.EscapeDataString(d.DisplayName)) }))
                        .ToList()));
                case "/api/freebusy/sites":
                    return Only(request, "GET") ?? Sites(args["directory"]);
                case "/api/freebusy/freerooms":
                    return Only(request, "GET") ?? FreeRooms(args);
                case "/api/core":
                    return Only(request, "GET") ?? Send(Obj("links", new[] { Link("imasettings", "/api/core/imasettings") }));
                case "/api/core/imasettings":
                    return Only(request, "GET") ?? Send(Obj(
                        "freebusy", Obj("href", "/api/freebusy/busytime?name=%NAME%@%SERVER%&format=icalendar"),
                        "passwordchange", Obj("href", "/changepassword")));
                case "/traveler":
                    return Only(request, "POST") ?? Upload(request, args);
                case "/servlet/traveler":
                    return Only(request, "GET") ?? RetrieveEncrypted(caller, args);
            }
            User owner = Data.Users.FirstOrDefault(u => path.StartsWith(u.MailPath, StringComparison.OrdinalIgnoreCase));
            return owner == null ? Error(404) : MailFile(request, caller, owner, path.Substring(owner.MailPath.Length), args);
        }

        Reply Mailboxes(User user)
        {
            if (user == null)
            {
                return Error(404);
            }
            string api = user.MailPath + "api/mail/";
            var rels = new[] { "inbox", "ooo", "quota", "trash", "delegates", "recentsentcontacts" };
            return Send(Obj("mailboxes", new[]
            {
                Obj("owner", Obj("displayName", user.DisplayName, "distinguishedName", user.DistinguishedName, "email", user.Email),
                    "links", rels.Select(r => Link(r, api + r)).ToList()),
            }));
        }

        User Resolve(DelegateEntry entry)
        {
            return Data.FindUser(entry.Name) ?? Data.FindUser(entry.Email);
        }

        DelegateEntry EntryFor(User owner, User user)
        {
            return user == null ? null : owner.Delegates.FirstOrDefault(d => d.Type != "default" && Resolve(d) == user);
        }

        /// <summary>The caller's rights on owner's mailbox: all for the owner, else its delegate entry or the default one.</summary>
        Access Rights(User owner, User caller)
        {
            if (owner == caller)
            {
                return new Access { What = "mail", Read = true, Create = true, Edit = true, Delete = true };
            }
            DelegateEntry entry = EntryFor(owner, caller) ?? owner.Delegates.FirstOrDefault(d => d.Type == "default");
            return entry != null && entry.Access != null ? entry.Access : new Access { What = "nothing" };
        }

        static object AccessJson(Access a)
        {
            return Obj("what", a.What, "read", a.Read, "create", a.Create, "edit", a.Edit, "delete", a.Delete);
        }

        Reply AccessOf(User owner, User caller)
        {
            return owner == null ? Error(404) : Send(AccessJson(Rights(owner, caller)));
        }

        Reply Sites(string directory)
        {
            AddressDirectory d = Data.Directories.FirstOrDefault(
                x => string.Equals(x.DisplayName, directory, StringComparison.OrdinalIgnoreCase));
            return d == null ? Error(404) : Send(Obj("sites", d.Sites.Select(s => Obj("displayName", s)).ToList()));
        }

        Reply FreeRooms(NameValueCollection args)
        {
            DateTime start, end;
            try
            {
                start = Data.ParseTime(args["start"]);
                end = Data.ParseTime(args["end"]);
            }
            catch (Exception)
            {
                return Error(400, "start and end must be yyyy-MM-ddTHH:mm:ssZ");
            }
            if (string.IsNullOrEmpty(args["site"]))
            {
                return Error(400, "site missing");
            }
            int capacity = Number(args["capacity"], 1);
            var rooms = Data.Rooms.Where(r => string.Equals(r.Site, args["site"], StringComparison.OrdinalIgnoreCase)
                && r.Capacity >= capacity
                && !r.Busy.Any(b => Data.ParseTime(b.Start) < end && Data.ParseTime(b.End) > start));
            return Send(Obj("rooms", rooms.Select(r => Obj("displayName", r.DisplayName, "distinguishedName", r.DistinguishedName,
                "email", r.Email, "capacity", r.Capacity.ToString())).ToList()));
        }

        Reply Upload(HttpListenerRequest request, NameValueCollection args)
        {
            string name = Path.GetFileName(args["filename"] ?? "");
            if (args["action"] != "upload" || name.Length == 0)
            {
                return Error(400);
            }
            Directory.CreateDirectory(UploadsFolder);
            using (var file = File.Create(Path.Combine(UploadsFolder, name)))
            {
                request.InputStream.CopyTo(file);
            }
            return Ok();
        }

        static Reply RetrieveEncrypted(User caller, NameValueCollection args)
        {
            if (args["action"] != "retrieveEncrypted")
            {
                return Error(400);
            }
            if (args["password"] != caller.Password)
            {
                return Error(403, "wrong password");
            }
            EncryptedMessage message = caller.Encrypted.FirstOrDefault(m => m.FileName == args["filename"]);
            if (message == null)
            {
                return Error(404);
            }
            string xml = "<Data><![CDATA[" + message.Mime + "]]></Data>";
            return new Reply { Type = "text/xml", Body = Encoding.UTF8.GetBytes(xml) };
        }

        static readonly string[] MailResources =
        {
            "inbox", "ooo", "quota", "trash", "trash/*", "delegates", "delegates/*", "recentsentcontacts",
        };

        /// <summary>
        /// A path under a mail file: the owner may do everything; others read with mail read rights,
        /// delete trash with mail delete rights.
        /// </summary>
        Reply MailFile(HttpListenerRequest request, User caller, User owner, string rest, NameValueCollection args)
        {
            Access rights = Rights(owner, caller);
            bool isOwner = owner == caller;
            bool mayRead = isOwner || (rights.What == "mail" && rights.Read);
            bool mayDelete = isOwner || (rights.What == "mail" && rights.Delete);
            if (rest.StartsWith("0/"))
            {
                Mail mail = Find(owner.Mails, rest.Substring(2).TrimEnd('/'));
                return Only(request, "GET") ?? (!mayRead ? Error(403) : mail == null ? Error(404) : Page(mail));
            }
            if (!rest.StartsWith("api/mail/"))
            {
                return Error(404);
            }
            string[] parts = rest.Substring("api/mail/".Length).Split(new[] { '/' }, 2);
            string item = parts.Length > 1 && parts[1].Length > 0 ? Uri.UnescapeDataString(parts[1]) : null;
            string resource = parts[0] + (item == null ? "" : "/*");
            string link = owner.MailPath + "api/mail/" + parts[0];
            switch (request.HttpMethod + " " + resource)
            {
                case "GET inbox":
                    return mayRead ? MailList(owner.Mails, link, args) : Error(403);
                case "GET ooo":
                    return mayRead ? Send(OooJson(owner.Ooo)) : Error(403);
                case "PUT ooo":
                    return isOwner ? SetOoo(owner, Read<Ooo>(request)) : Error(403);
                case "GET quota":
                    return mayRead ? Send(QuotaJson(owner.Quota)) : Error(403);
                case "GET trash":
                    return mayRead ? MailList(owner.Trash, link, args) : Error(403);
                case "DELETE trash/*":
                    return mayDelete ? Remove(owner.Trash, Find(owner.Trash, item)) : Error(403);
                case "GET delegates":
                    return isOwner ? DelegateList(owner, link) : Error(403);
                case "POST delegates":
                    return isOwner ? AddDelegate(owner, Read<DelegateEntry>(request)) : Error(403);
                case "PUT delegates/*":
                    return isOwner ? ChangeDelegate(EntryFor(owner, Data.FindUser(item)), Read<DelegateEntry>(request)) : Error(403);
                case "DELETE delegates/*":
                    return isOwner ? Remove(owner.Delegates, EntryFor(owner, Data.FindUser(item))) : Error(403);
                case "GET recentsentcontacts":
                    return mayRead ? RecentContacts(owner, args) : Error(403);
            }
            return MailResources.Contains(resource) ? Error(405) : Error(404);
        }

        static Mail Find(List<Mail> mails, string unid)
        {
            return mails.FirstOrDefault(m => string.Equals(m.Unid, unid, StringComparison.OrdinalIgnoreCase));
        }

        static Reply Page(Mail mail)
        {
            string html = string.Format("<html><head><title>{1}</title></head><body>"
                + "<p>From: {0}<br>Subject: {1}<br>Date: {2}</p><div>{3}</div></body></html>",
                HttpUtility.HtmlEncode(mail.From), HttpUtility.HtmlEncode(mail.Subject),
                HttpUtility.HtmlEncode(mail.Date), HttpUtility.HtmlEncode(mail.Body));
            return new Reply { Type = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };
        }

        static Reply Remove<T>(List<T> list, T item) where T : class
        {
            if (item == null)
            {
                return Error(404);
            }
            list.Remove(item);
            return Ok();
        }

        static Reply MailList(List<Mail> mails, string link, NameValueCollection args)
        {
            int start = Math.Max(0, Number(args["start"], 0));
            List<Mail> page = mails.Skip(start).Take(Math.Max(0, Number(args["count"], mails.Count))).ToList();
            Reply reply = Send(page.Select(m => Obj("href", link + "/" + m.Unid, "from", Obj("displayName", m.From),
                "subject", m.Subject, "date", m.Date)).ToList());
            reply.Range = string.Format("items {0}-{1}/{2}", start, Math.Max(start, start + page.Count - 1), mails.Count);
            return reply;
        }

        static object OooJson(Ooo o)
        {
            return Obj("enabled", o.Enabled, "start", o.Start, "end", o.End, "subject", o.Subject, "message", o.Message,
                "appendReturnToSubject", o.AppendReturnToSubject, "sendToExternal", o.SendToExternal);
        }

        static object QuotaJson(Quota q)
        {
            return Obj("enabled", q.Enabled, "quotaSize", q.QuotaSize, "warningSize", q.WarningSize,
                "usedSize", q.UsedSize, "actualSize", q.ActualSize);
        }

        static Reply SetOoo(User owner, Ooo ooo)
        {
            if (ooo == null)
            {
                return Error(400);
            }
            owner.Ooo = ooo;
            return Ok();
        }

        Reply DelegateList(User owner, string link)
        {
            return Send(Obj("delegates", owner.Delegates.Select(d =>
            {
                User u = Resolve(d);
                string name = u != null ? u.DisplayName : d.Name;
                string email = u != null ? u.Email : d.Email;
                return Obj("href", link + "/" + Uri.EscapeDataString(name ?? email ?? ""), "type", d.Type,
                    "access", d.Access == null ? null : AccessJson(d.Access), "name", name, "email", email);
            }).ToList()));
        }

        Reply AddDelegate(User owner, DelegateEntry posted)
        {
            if (posted == null || posted.Access == null || posted.Access.What == null)
            {
                return Error(400);
            }
            User user = Resolve(posted);
            if (user == null)
            {
                return Error(404, "unknown user");
            }
            DelegateEntry entry = EntryFor(owner, user);
            if (entry == null)
            {
                entry = new DelegateEntry { Type = posted.Type ?? "person", Name = user.DisplayName, Email = user.Email };
                owner.Delegates.Add(entry);
            }
            entry.Access = posted.Access;
            return Ok();
        }

        static Reply ChangeDelegate(DelegateEntry entry, DelegateEntry put)
        {
            if (entry == null)
            {
                return Error(404);
            }
            if (put == null || put.Access == null || put.Access.What == null)
            {
                return Error(400);
            }
            entry.Access = put.Access;
            return Ok();
        }

        static Reply RecentContacts(User owner, NameValueCollection args)
        {
            int n = Math.Min(Number(args["scan"], int.MaxValue), Number(args["count"], int.MaxValue));
            var list = owner.RecentContacts.Take(Math.Max(0, n)).Select(c => Obj("displayName", c.DisplayName, "email", c.Email,
                "frequency", c.Frequency, "date", c.Date)).ToList();
            return Send(Obj("recentContacts", list, "count", list.Count));
        }
    }
}
