/*
 * Wraps the JSON object whose delegates array becomes a list of DelegateInfo entries.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class DelegateList
    {
        [DataMember(Name = "delegates")]
        public List<DelegateInfo> delegates { get; set; }
    }
}
