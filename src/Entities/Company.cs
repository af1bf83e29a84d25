/*
 * Company entity holding only an id and a name.
 */
using System;

namespace RalreRix.Entities
{
    public class Company
    {
        public Guid CompanyId { get; set; }
        public String Name { get; set; }
    }
}
