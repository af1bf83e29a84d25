using AutoMapper;
using RalreRix.DataContracts;

namespace RalreRix.Entities
{
    /// <summary>
    /// Result of an operation that can be turned into a contract for a reply.
    /// </summary>
    public class ServiceResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Configures a new mapper on every call, then copies Success and ErrorMessage into a new
        /// contract.
        /// </summary>
        public ServiceResponseContract ToContract()
        {
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<ServiceResponse, ServiceResponseContract>()).CreateMapper();
            return mapper.Map<ServiceResponse, ServiceResponseContract>(this);
        }
    }
}
