/*
 * One change-log record: which row of which table was acted on, how, when, by which user and on
 * which device, plus a version and a serialized entity. LocalDBHelper builds these on save and
 * delete and stores them, and ToContract turns one into a SyncContract for transfer.
 */
using System;

using DallatroUtils.Extensions;
using RalreRix.DataContracts;
using AutoMapper;

namespace RalreRix.Entities
{
    public class Sync
    {
        /// <summary>
        /// Starts the strings at String.Empty, the ids at Guid.Empty and the numbers at zero, so a
        /// partly filled Sync has no null members.
        /// </summary>
        public Sync()
        {
            Version = 0;
            
            ActionTable = String.Empty;
            ActionColumn = String.Empty;
            ActionValue = Guid.Empty;
            Action = 0;
            ActionTime = 0;
            ActionUserId = Guid.Empty;
            ActionUserDeviceId = Guid.Empty;

            SerializedEntityToSync = String.Empty;
        }

        [SkipPropertyForQuery]
        public int Version { get; set; }
        public string ActionTable { get; set; }
        public string ActionColumn { get; set; }
        public Guid ActionValue { get; set; }
        public int Action { get; set; }
        /// <summary>
        /// LocalDBHelper fills this with DateTime.Now.Ticks, which is local time counted in
        /// 100-nanosecond ticks.
        /// </summary>
        public long ActionTime { get; set; }
        public Guid ActionUserId { get; set; }
        public Guid ActionUserDeviceId { get; set; }

        [SkipPropertyForQuery]
        public string SerializedEntityToSync { get; set; }

        /// <summary>
        /// Configures a new mapper on every call, then copies every member into a new contract.
        /// </summary>
        public SyncContract ToContract()
        {
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<Sync, SyncContract>()).CreateMapper();
            return mapper.Map<Sync, SyncContract>(this);
        }
    }
}
