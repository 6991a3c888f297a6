/*
 * Maps one mail summary from JSON: its href, the sender's display name, the subject and the date,
 * with the date left as an unparsed string.
 */
namespace DominoAddin
{
    using System.Runtime.Serialization;

    [DataContract]
    public class MailInfo
    {
        [DataMember(Name = "href")]
        public string href { get; set; }

        [DataMember(Name = "from")]
        public MailInfo.SenderInfo from { get; set; }

        [DataMember(Name = "subject")]
        public string subject { get; set; }

        [DataMember(Name = "date")]
        public string date { get; set; }

        public class SenderInfo
        {
            public string displayName { get; set; }
        }
    }
}
