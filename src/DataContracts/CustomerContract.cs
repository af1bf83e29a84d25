/*
 * Serializable customer record with an id, a display name, personal name parts, a postal address,
 * three phone numbers, an email, a free-text remark and memo, and an active flag. Only members
 * marked DataMember take part in serialization, and every member here is marked.
 */
using System;
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    /// <summary>
    /// Unlike the Customer entity, this contract has no ApplicationId member.
    /// </summary>
    [DataContract]
    public class CustomerContract
    {
        [DataMember]
        public Guid CustomerId { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string PostalCode { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string CountryCode { get; set; }
        [DataMember]
        public string District { get; set; }
        [DataMember]
        public string Phone1 { get; set; }
        [DataMember]
        public string Phone2 { get; set; }
        [DataMember]
        public string Phone3 { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string Remark { get; set; }
        [DataMember]
        public string Memo { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
    }
}
