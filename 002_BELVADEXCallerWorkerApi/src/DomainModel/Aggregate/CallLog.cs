using System;
using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 通话记录
    /// </summary>
    public class CallLog : ICallLog
    {
        public int Id { get; set; }

        public int OwnerType { get; set; }

        public int OwnerId { get; set; }

        public DateTime Date { get; set; }

        public int ClientUserId { get; set; }

        public string ClientPhoneNumber { get; set; }

        public bool PutThrough { get; set; }

        /// <summary>通话时长（秒）</summary>
        public int CallDuration { get; set; }
    }
}
