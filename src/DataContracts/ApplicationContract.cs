/*
 * Serializable application record carrying only an id and a name across the data contract.
 */
using System;
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class ApplicationContract
    {
        [DataMember]
        public Guid ApplicationId { get; set; }
        [DataMember]
        public String Name { get; set; }
    }
}
