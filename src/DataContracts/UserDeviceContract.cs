/*
 * Serializable device record: id, number, type, code and owning user id. The entity's
 * DeviceIdentifierGuid has no member here.
 */
using System;
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class UserDeviceContract
    {
        [DataMember]
        public Guid DeviceId { get; set; }
        [DataMember]
        public int No { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public Guid SCCUserId { get; set; }

    }
}
