/*
 * Serializable server record: an id and the server's URL.
 */
using System;
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class ServerContract
    {
        [DataMember]
        public Guid ServerId { get; set; }
        [DataMember]
        public string Url{ get; set; }
    }
}
