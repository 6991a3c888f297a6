/*
 * Maps a JSON list of sites, each carrying only a display name.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class SitesInfo
    {
        [DataMember(Name="sites")]
        public List<site> sites { get; set; }

        public class site
        {
            public string displayName { get; set; }
        }
    }
}
