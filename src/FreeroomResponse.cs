/*
 * Maps a JSON list of rooms, each identified by display name, distinguished name and email.
 */
namespace DominoAddin
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class FreeroomResponse
    {
        [DataMember(Name="rooms")]
        public List<room> rooms { get; set; }

        public class room
        {
           public string displayName { get; set; }

            public string distinguishedName { get; set; }

            public string email { get; set; }

           /// <summary>
           /// capacity is kept as a string, not a number, so any numeric use needs parsing first.
           /// </summary>
           public string capacity { get; set; }
        }
    }
}
