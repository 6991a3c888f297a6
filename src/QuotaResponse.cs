/*
 * Maps quota figures from JSON: an enabled flag plus quota, warning, used and actual sizes. All
 * sizes are kept as strings, so comparing them needs parsing first.
 */
namespace DominoAddin
{
    using System.Runtime.Serialization;

    [DataContract]
    public class QuotaResponse
    {
        [DataMember(Name = "enabled")]
        public bool enabled { get; set; }

        [DataMember(Name = "quotaSize")]
        public string quotaSize { get; set; }

        [DataMember(Name = "warningSize")]
        public string warningSize { get; set; }

        [DataMember(Name = "usedSize")]
        public string usedSize { get; set; }

        [DataMember(Name = "actualSize")]
        public string actualSize { get; set; }
    }
}
