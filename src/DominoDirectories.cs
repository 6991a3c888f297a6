/*
 * Maps a JSON reply that lists directories, each with a display name and a list of rel/href link
 * pairs.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class DominoDirectories
    {
        [DataMember(Name="directories")]
        public List<directory> directories { get; set; }

        public class directory
        {
            [DataMember(Name="displayName")]
            public string displayName { get; set; }

            [DataMember(Name="links")]
            public List<link> links { get; set; }

            /// <summary>
            /// One link: a relation name paired with a target href, both kept as plain strings.
            /// </summary>
            public class link
            {
                public string rel { get; set; }
                public string href { get; set; }
            }
        }
    }
}
