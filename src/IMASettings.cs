/*
 * Maps a settings reply that gives separate href links for free/busy and for password change, each
 * wrapped in its own small object.
 */
namespace DominoAddin
{
    using System.Runtime.Serialization;

    [DataContract]
    public class IMASettings
    {
        [DataMember(Name = "freebusy")]
        public freebusyint freebusy { get; set; }

        [DataMember(Name = "passwordchange")]
        public passwordint passwordchange { get; set; }

        public class freebusyint
        {
            [DataMember(Name = "href")]
            public string href { get; set; }
        }

        public class passwordint
        {
            [DataMember(Name = "href")]
            public string href { get; set; }
        }
    }
}
