/*
 * Maps a JSON array of rel/href link pairs into a list of link objects.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ServiceLinks
    {
        [DataMember(Name="links")]
        public List<link> links { get; set; }
        public class link
        {
            public string rel { get; set; }
            public string href { get; set; }
        }
    }
}
