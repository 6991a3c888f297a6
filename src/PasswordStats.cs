/*
 * Maps password status from JSON: a change interval plus separate blocks for the internet password
 * and the Notes password. Both blocks give a last change date and an expires flag. Only the
 * internet block has changeoverhttp and syncwithnotes, and only the Notes block has an expire
 * date.
 */
namespace DominoAddin
{
    using System.Runtime.Serialization;

    [DataContract]
    public class PasswordStats
    {
        [DataMember(Name = "changeinterval")]
        public int changeinterval { get; set; }

        [DataMember(Name = "internetpassword")]
        public internetpasswordint internetpassword { get; set; }

        [DataMember(Name = "notespassword")]
        public notespasswordint notespassword { get; set; }

        public class internetpasswordint
        {
            [DataMember(Name = "changeoverhttp")]
            public bool changeoverhttp { get; set; }

            [DataMember(Name = "syncwithnotes")]
            public bool syncwithnotes { get; set; }

            /// <summary>
            /// Dates in both blocks are plain strings; no format is checked when the JSON is read.
            /// </summary>
            [DataMember(Name = "lastchangedate")]
            public string lastchangedate { get; set; }

            [DataMember(Name = "expires")]
            public bool expires { get; set; }
        }

        public class notespasswordint
        {
            [DataMember(Name = "lastchangedate")]
            public string lastchangedate { get; set; }

            [DataMember(Name = "expires")]
            public bool expires { get; set; }

            [DataMember(Name = "expiredate")]
            public string expiredate { get; set; }
        }
    }
}
