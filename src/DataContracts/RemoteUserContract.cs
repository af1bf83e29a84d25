/*
 * Serializable snapshot of a signed-in user's session: session id, issued token, user id and type,
 * customer name, credentials and personal name. It also carries the application, the customer, the
 * selected database, the device and the databases the user can choose from. The nested members use
 * entity classes rather than contract classes, and the members match RemoteUser one for one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalreRix.Entities;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class RemoteUserContract
    {
        [DataMember]
        public Guid SessionId { get; set; }
        [DataMember]
        public string GeneratedTokenForUser { get; set; }
        [DataMember]
        public Guid UserId { get; set; }
        [DataMember]
        public int UserType { get; set; }
        [DataMember]
        public string CustomerName { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public Application Application { get; set; }
        [DataMember]
        public Customer Customer { get; set; }
        [DataMember]
        public CustomerDatabase SelectedDatabase { get; set; }
        [DataMember]
        public UserDevice Device { get; set; }
        [DataMember]
        public List<CustomerDatabase> AvailableDatabases { get; set; }
     }
}
