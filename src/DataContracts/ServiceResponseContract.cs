/*
 * Serializable outcome of a service call: a success flag and an error message.
 */
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class ServiceResponseContract
    {
        [DataMember]
        public bool Success { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
