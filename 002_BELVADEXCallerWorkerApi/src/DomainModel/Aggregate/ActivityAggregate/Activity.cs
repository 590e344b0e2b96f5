/*
 * Describes promotions: Activity is a named promotion, ActivityNg is a dated discount with a
 * ServiceTypeId filter and a ReturnMoney amount, and OrderActivityNg links a ServiceOrder to the
 * ActivityNg it received.
 */
using System;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;

namespace DomainModel.Aggregate.ActivityAggregate
{
    /// <summary>
    /// 下单时参加的活动
    /// </summary>
    public class Activity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// 客户优惠活动（优惠卡等）
    /// </summary>
    public class ActivityNg
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>适用的服务类型，空为全部</summary>
        public int? ServiceTypeId { get; set; }

        public ReturnTypeEnum ReturnType { get; set; }

        /// <summary>优惠金额</summary>
        public decimal ReturnMoney { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 订单享受的优惠活动
    /// </summary>
    public class OrderActivityNg
    {
        public int Id { get; set; }

        /// <summary>
        /// Both keys in this link row are nullable, so a row may hold an order, an activity, or
        /// only one of them.
        /// </summary>
        public Guid? OrderId { get; set; }

        public ServiceOrder Order { get; set; }

        public int? ActivityNgId { get; set; }

        public ActivityNg ActivityNg { get; set; }
    }
}
