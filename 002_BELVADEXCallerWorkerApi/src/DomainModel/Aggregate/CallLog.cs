/*
 * Records one call to a service provider: who called, when, whether it connected and how many
 * seconds it lasted. It implements ICallLog.
 */
using System;
using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 通话记录
    /// </summary>
    public partial class CallLog : ICallLog
    {
        public int Id { get; set; }

        /// <summary>被叫方类型</summary>
        public int OwnerType { get; set; }

        /// <summary>被叫方（Worker.Id）</summary>
        public int OwnerId { get; set; }

        /// <summary>通话时间</summary>
        public DateTime Date { get; set; }

        /// <summary>呼叫的客户</summary>
        public int ClientUserId { get; set; }

        /// <summary>
        /// Kept as its own copy beside ClientUserId, so reading a log does not need the client
        /// record.
        /// </summary>
        public string ClientPhoneNumber { get; set; }

        /// <summary>是否接通</summary>
        public bool PutThrough { get; set; }

        /// <summary>通话时长（秒）</summary>
        public int CallDuration { get; set; }
    }
}
