/*
 * Maps a JSON reply that lists mailboxes. Each mailbox carries rel/href links and an owner with a
 * display name, a distinguished name and an email address.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class DominoMailBoxes
    {
        [DataMember(Name="mailboxes")]
        public List<mailbox> mailboxes { get; set; }

        public class link
        {
            public string rel { get; set; }
            public string href { get; set; }
        }


        public class owner
        {
            [DataMember(Name = "displayName")]
            public string displayName { get; set; }

            [DataMember(Name = "distinguishedName")]
            public string distinguishedName { get; set; }

            [DataMember(Name = "email")]
            public string email { get; set; }
        }

        public class mailbox
        {
            [DataMember(Name = "links")]
            public List<link> links { get; set; }
            /// <summary>
            /// owner is a public field rather than a property, unlike every other member of these
            /// types.
            /// </summary>
            [DataMember(Name="owner")]
            public owner owner;
        }
    }
}
