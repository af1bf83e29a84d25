using System;

using AutoMapper;
using RalreRix.DataContracts;

namespace RalreRix.Entities
{
    /// <summary>
    /// Position together with a time value, mapped to LocationContract by name.
    /// </summary>
    public class Location
    {
        public Location()
        {
            Lattitude = 0;
            Longitude = 0;
            DateTime = 0;
        }

        public decimal Lattitude;
        public decimal Longitude;
        public long DateTime;
        
        /// <summary>
        /// Registers the map again on every call through AutoMapper's static API, then copies the
        /// values into a new contract.
        /// </summary>
        public LocationContract ToContract()
        {
            Mapper.CreateMap<Location, LocationContract>();
            LocationContract contract = Mapper.Map<Location, LocationContract>(this);

            return contract;
        }
    }
}
