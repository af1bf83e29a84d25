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
        /// Configures a new AutoMapper mapper on every call, then copies the values into a new
        /// contract.
        /// </summary>
        public LocationContract ToContract()
        {
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<Location, LocationContract>()).CreateMapper();
            return mapper.Map<Location, LocationContract>(this);
        }
    }
}
