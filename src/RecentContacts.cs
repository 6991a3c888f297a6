/*
 * Maps a list of recent contacts and a count sent alongside it. Each record has a display name, an
 * email, an integer frequency and a date string.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class RecentContacts
    {
        [DataMember(Name="recentContacts")]
        public List<PersonRecord> recentContacts { get; set; }

        /// <summary>
        /// count is taken from the JSON as sent and is not checked against the list length.
        /// </summary>
        [DataMember(Name = "count")]
        public int count { get; set; }

        public class PersonRecord
        {
            public string displayName { get; set; }

            public string email { get; set; }

            public int frequency { get; set; }

            public string date { get; set; }
        }
    }
}
