/*
 * Serializable position sample: latitude, longitude and a long timestamp, exposed as public fields
 * rather than properties.
 */
using System;
using System.Runtime.Serialization;

namespace RalreRix.DataContracts
{
    [DataContract]
    public class LocationContract
    {
        [DataMember]
        public decimal Lattitude;
        [DataMember]
        public decimal Longitude;
        [DataMember]
        public long DateTime;
    }
}
