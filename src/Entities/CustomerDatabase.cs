/*
 * Customer database entity: id, name, the hosting Server, the owning Company and a files path.
 */
using System;

namespace RalreRix.Entities
{
    public class CustomerDatabase
    {
        public Guid DatabaseId { get; set; }
        public String Name { get; set; }
        public Server Server { get; set; }
        public Company Company { get; set; }
        public string FilesPath { get; set; }
    }
}
