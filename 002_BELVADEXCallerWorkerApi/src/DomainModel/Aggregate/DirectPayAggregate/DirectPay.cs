/*
 * Models a client paying a worker directly, plus refund requests against such a payment, each
 * linked back through DirectPayId.
 */
using System;
using DomainModel.Enum;
using DomainModel.ValueObjects;

namespace DomainModel.Aggregate.DirectPayAggregate
{
    /// <summary>
    /// 客户扫师傅二维码直接付款
    /// </summary>
    public class DirectPay
    {
        public int Id { get; set; }

        /// <summary>收款人</summary>
        public int? ReceiverId { get; set; }

        public User Receiver { get; set; }

        public Money Money { get; set; }

        public DateTime PayTime { get; set; }
    }

    /// <summary>
    /// 直付退款申请
    /// </summary>
    public class DirectPayRefounds
    {
        public int Id { get; set; }

        public int? DirectPayId { get; set; }

        public DirectPay DirectPay { get; set; }

        public DirectPayRefoundStatusEnum Status { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// Kept separate from DirectPay.Money, so a refund amount can differ from the amount paid.
        /// </summary>
        public Money Money { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>师傅是否已审核</summary>
        public bool IsWorkerCheck { get; set; }

        /// <summary>
        /// Stays null until a check time is recorded.
        /// </summary>
        public DateTime? WorkerCheckTime { get; set; }

        public string WorkerCheckReamrk { get; set; }
    }
}
