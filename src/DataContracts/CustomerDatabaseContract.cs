/*
 * Serializable description of one customer database: its id, name, hosting server, owning company
 * and files path. Server and Company are typed as entity classes, not as their contract classes.
 */
using System;
using System.Runtime.Serialization;
using RalreRix.Entities;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class CustomerDatabaseContract
    {
        [DataMember]
        public Guid DatabaseId { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public Server Server { get; set; }
        [DataMember]
        public Company Company { get; set; }
        [DataMember]
        public string FilesPath { get; set; }
    }
}
