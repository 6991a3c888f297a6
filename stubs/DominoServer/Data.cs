// Stand-in for the Domino mail server, used to run and test the add-in.
// The state it serves: loaded from the data file, changed in memory by PUT/POST/DELETE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace DominoServer
{
    [DataContract]
    public class Data
    {
        /// <summary>Held while a request reads or changes the state; tests take it too.</summary>
        public object Lock { get; private set; }

        [DataMember(Name = "users")]
        public List<User> Users;

        [DataMember(Name = "rooms")]
        public List<Room> Rooms;

        [DataMember(Name = "directories")]
        public List<AddressDirectory> Directories;

        public static Data Load(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var data = (Data)new DataContractJsonSerializer(typeof(Data)).ReadObject(stream);
                data.Lock = new object();
                data.Users = data.Users ?? new List<User>();
                data.Rooms = data.Rooms ?? new List<Room>();
                data.Directories = data.Directories ?? new List<AddressDirectory>();
                foreach (var u in data.Users)
                {
                    u.Quota = u.Quota ?? new Quota();
                    u.Ooo = u.Ooo ?? new Ooo();
                    u.Trash = u.Trash ?? new List<Mail>();
                    u.Mails = u.Mails ?? new List<Mail>();
                    u.Delegates = u.Delegates ?? new List<DelegateEntry>();
                    u.RecentContacts = u.RecentContacts ?? new List<Contact>();
                    u.Encrypted = u.Encrypted ?? new List<EncryptedMessage>();
                }
                foreach (var r in data.Rooms)
                {
                    r.Busy = r.Busy ?? new List<BusyTime>();
                }
                return data;
            }
        }

        /// <summary>A user by display name, common name, distinguished name, email or short name.</summary>
        public User FindUser(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            name = name.Trim();
            return Users.FirstOrDefault(u => u.Names().Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
        }

        public static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }

    [DataContract]
    public class User
    {
        [DataMember(Name = "displayName")] public string DisplayName;
        [DataMember(Name = "distinguishedName")] public string DistinguishedName;
        [DataMember(Name = "email")] public string Email;
        [DataMember(Name = "password")] public string Password;
        [DataMember(Name = "mailFile")] public string MailFile;
        [DataMember(Name = "quota")] public Quota Quota;
        [DataMember(Name = "ooo")] public Ooo Ooo;
        [DataMember(Name = "trash")] public List<Mail> Trash;
        [DataMember(Name = "mails")] public List<Mail> Mails;
        [DataMember(Name = "delegates")] public List<DelegateEntry> Delegates;
        [DataMember(Name = "recentContacts")] public List<Contact> RecentContacts;
        [DataMember(Name = "encrypted")] public List<EncryptedMessage> Encrypted;

        /// <summary>Path of the mail file as used in URLs, e.g. "/mail/aberg.nsf/".</summary>
        public string MailPath
        {
            get { return "/" + MailFile + "/"; }
        }

        public IEnumerable<string> Names()
        {
            yield return DisplayName;
            yield return DisplayName.Split('/')[0];
            yield return DistinguishedName;
            yield return Email;
            yield return Email.Split('@')[0];
            yield return Path.GetFileNameWithoutExtension(MailFile);
        }
    }

    [DataContract]
    public class Quota
    {
        [DataMember(Name = "enabled")] public bool Enabled;
        [DataMember(Name = "quotaSize")] public string QuotaSize;
        [DataMember(Name = "warningSize")] public string WarningSize;
        [DataMember(Name = "usedSize")] public string UsedSize;
        [DataMember(Name = "actualSize")] public string ActualSize;
    }

    [DataContract]
    public class Ooo
    {
        [DataMember(Name = "enabled")] public bool Enabled;
        [DataMember(Name = "start")] public string Start;
        [DataMember(Name = "end")] public string End;
        [DataMember(Name = "subject")] public string Subject;
        [DataMember(Name = "message")] public string Message;
        [DataMember(Name = "appendReturnToSubject")] public bool AppendReturnToSubject;
        [DataMember(Name = "sendToExternal")] public bool SendToExternal;
    }

    [DataContract]
    public class Mail
    {
        [DataMember(Name = "unid")] public string Unid;
        [DataMember(Name = "from")] public string From;
        [DataMember(Name = "subject")] public string Subject;
        [DataMember(Name = "date")] public string Date;
        [DataMember(Name = "body")] public string Body;
    }

    [DataContract]
    public class DelegateEntry
    {
        [DataMember(Name = "type")] public string Type;
        [DataMember(Name = "name")] public string Name;
        [DataMember(Name = "email")] public string Email;
        [DataMember(Name = "access")] public Access Access;
    }

    [DataContract]
    public class Access
    {
        [DataMember(Name = "what")] public string What;
        [DataMember(Name = "read")] public bool Read;
        [DataMember(Name = "create")] public bool Create;
        [DataMember(Name = "edit")] public bool Edit;
        [DataMember(Name = "delete")] public bool Delete;
    }

    [DataContract]
    public class Contact
    {
        [DataMember(Name = "displayName")] public string DisplayName;
        [DataMember(Name = "email")] public string Email;
        [DataMember(Name = "frequency")] public int Frequency;
        [DataMember(Name = "date")] public string Date;
    }

    [DataContract]
    public class EncryptedMessage
    {
        [DataMember(Name = "filename")] public string FileName;

        /// <summary>The MIME text, one line per entry; joined with CRLF.</summary>
        [DataMember(Name = "mime")] public List<string> Lines;

        public string Mime
        {
            get { return string.Join("\r\n", Lines) + "\r\n"; }
        }
    }

    [DataContract]
    public class Room
    {
        [DataMember(Name = "displayName")] public string DisplayName;
        [DataMember(Name = "distinguishedName")] public string DistinguishedName;
        [DataMember(Name = "email")] public string Email;
        [DataMember(Name = "site")] public string Site;
        [DataMember(Name = "capacity")] public int Capacity;
        [DataMember(Name = "busy")] public List<BusyTime> Busy;
    }

    /// <summary>A busy interval in UTC, "yyyy-MM-ddTHH:mm:ssZ".</summary>
    [DataContract]
    public class BusyTime
    {
        [DataMember(Name = "start")] public string Start;
        [DataMember(Name = "end")] public string End;
    }

    [DataContract]
    public class AddressDirectory
    {
        [DataMember(Name = "displayName")] public string DisplayName;
        [DataMember(Name = "sites")] public List<string> Sites;
    }
}
