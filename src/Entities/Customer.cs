/*
 * Customer entity with the same fields as CustomerContract, plus ApplicationId, which the contract
 * lacks. The extra field means a Customer and its contract are not an exact one-for-one match.
 */
using System;

namespace RalreRix.Entities
{
    public class Customer
    {
        public Guid CustomerId { get; set; }
        public String Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string District { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string Email { get; set; }
        public string Remark { get; set; }
        public string Memo { get; set; }
        public Guid ApplicationId { get; set; }
        public bool IsActive { get; set; }
    }
}
