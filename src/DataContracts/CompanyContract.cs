/*
 * Serializable company record carrying only an id and a name across the data contract.
 */
using System;
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class CompanyContract
    {
        [DataMember]
        public Guid CompanyId { get; set; }
        [DataMember]
        public String Name { get; set; }
    }
}
