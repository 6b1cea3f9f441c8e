/*
 * Data contract for one operating-system service. Every attribute, including state and start mode,
 * travels as text.
 */
using System.Runtime.Serialization;

namespace PrisaZa
{
    [DataContract]
    public class ServicesUtil
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string State { get; set; }
        [DataMember] public string StartMode { get; set; }
        [DataMember] public string Status { get; set; }
        [DataMember] public string AcceptStop { get; set; }
        [DataMember] public string PathName { get; set; }
    }
}
