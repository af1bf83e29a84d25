/*
 * Device entity that also carries DeviceIdentifierGuid, a field UserDeviceContract lacks.
 */
using System;

namespace RalreRix.Entities
{
    public class UserDevice
    {
        public Guid DeviceId { get; set; }
        public Guid DeviceIdentifierGuid { get; set; }
        public int No { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public Guid SCCUserId { get; set; }
    }
}
