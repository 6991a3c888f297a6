/*
 * Maps a JSON list of services, each with a name, an enabled flag, a version string and an href.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class DominoServices
    {
        /// <summary>
        /// The JSON key is lower-case "services" while the property is named Services.
        /// </summary>
        [DataMember(Name="services")]
        public List<service> Services { get; set; }

        public class service
        {
            public string name { get; set; }

            public bool enabled { get; set; }

            public string version { get; set; }

            public string href { get; set; }
        }
    }
}
