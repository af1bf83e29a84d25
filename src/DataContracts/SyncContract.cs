/*
 * Serializable form of one Sync change record: the table, key column and key value acted on, an
 * action code, a tick timestamp, the acting user and device, a version and a serialized entity.
 * Sync.ToContract fills it by matching member names.
 */
using System;
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class SyncContract
    {
        [DataMember]
        public int Version { get; set; }
        [DataMember]
        public string ActionTable { get; set; }
        [DataMember]
        public string ActionColumn { get; set; }
        [DataMember]
        public Guid ActionValue { get; set; }
        [DataMember]
        public int Action { get; set; }
        [DataMember]
        public long ActionTime { get; set; }
        [DataMember]
        public Guid ActionUserId { get; set; }
        [DataMember]
        public Guid ActionUserDeviceId { get; set; }

        [DataMember]
        public string SerializedEntityToSync { get; set; }
    }
}
