/*
 * Holds one delegate entry read from JSON. The entry has a link, a type, an access set, and an
 * identity stored as either a display name or an email address. The nested access class compares
 * two access sets field by field.
 */
namespace DominoAddin
{
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract]
    public class DelegateInfo
    {
        public const string CALENDAR = "calendar";
        public const string MAIL = "mail";
        public const string GRP = "group";
        public const string PERSON = "person";

        [DataMember(Name = "href")]
        public string href { get; set; }

        [DataMember(Name = "type")]
        public string type { get; set; }
        
        [DataMember(Name = "access")]
        public DelegateAccess access { get; set; }

        [DataMember(Name = "name")]
        public string name { get; set; }

        [DataMember(Name = "email")]
        public string email { get; set; }

        /// <summary>
        /// Prefers name over email and returns an empty string when both are null, so callers never
        /// get null.
        /// </summary>
        public string getUserId()
        {
            if (name != null)
            {
                return name;
            }
            if (email != null)
            {
                return email;
            }
            return "";
        }

        /// <summary>
        /// A value containing '@' goes to email; anything else, null included, goes to name. The
        /// other field keeps its old value, so after setUserId("a@b") a name set earlier still wins
        /// in getUserId.
        /// </summary>
        public void setUserId(string value)
        {
            if ((value != null) && value.Contains('@'))
            {
                email = value;
            }
            else
            {
                name = value;
            }
        }

        public class DelegateAccess
        {
            public string what { get; set; }

            public bool read { get; set; }

            public bool create { get; set; }

            public bool edit { get; set; }

            public bool delete { get; set; }

            /// <summary>
            /// Returns false for any object that is not a DelegateAccess; otherwise returns true
            /// only when the scope string and all four permission flags match.
            /// </summary>
            public bool SameAs(object obj)
            {
                if (!(obj is DelegateAccess))
                {
                    return false;
                }
                DelegateAccess access = obj as DelegateAccess;
                return ((((what.Equals(access.what) && (read == access.read)) && (create == access.create)) && (edit == access.edit)) && (delete == access.delete));
            }
        }
    }
}
