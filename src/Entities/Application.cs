/*
 * Application entity holding only an id and a name.
 */
using System;

namespace RalreRix.Entities
{
    public class Application
    {
        public Guid ApplicationId { get; set; }
        public String Name { get; set; }
    }
}
