/*
 * A signed-in user's session: identity, credentials and token, the application and customer, the
 * device, the selected database and the databases on offer. RemoteUserContract carries the same
 * fourteen members under the same names.
 */
using System;
using System.Collections.Generic;

namespace RalreRix.Entities
{
    public class RemoteUser
    {
        public Guid SessionId { get; set; }
        public string GeneratedTokenForUser { get; set; }
        public Guid UserId { get; set; }
        public int UserType { get; set; }
        public string CustomerName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Application Application { get; set; }
        public Customer Customer { get; set; }
        public CustomerDatabase SelectedDatabase { get; set; }
        public UserDevice Device { get; set; }

        public List<CustomerDatabase> AvailableDatabases { get; set; }
    }
}
