/*
 * Maps out-of-office settings from JSON: an enabled flag, start and end kept as strings, the reply
 * subject and message, and the appendReturnToSubject and sendToExternal flags.
 */
namespace DominoAddin
{
    using System.Runtime.Serialization;

    [DataContract]
    public class OOOResponse
    {
        [DataMember(Name = "enabled")]
        public bool enabled { get; set; }

        [DataMember(Name = "start")]
        public string start { get; set; }

        [DataMember(Name = "appendReturnToSubject")]
        public bool appendReturnToSubject { get; set; }

        [DataMember(Name = "message")]
        public string message { get; set; }

        [DataMember(Name = "end")]
        public string end { get; set; }

        [DataMember(Name = "subject")]
        public string subject { get; set; }

        [DataMember(Name = "sendToExternal")]
        public bool sendToExternal { get; set; }
    }
}
