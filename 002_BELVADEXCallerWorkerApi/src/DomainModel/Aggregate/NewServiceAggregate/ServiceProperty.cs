/*
 * Models the service catalogue. A ServiceProduct groups ServiceProperty items, and each item has
 * price rows with an optional unit of measure. Each item also has reward rules that give an amount
 * to listed user types for a trigger, optionally limited by order price.
 */
using System;
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate.NewServiceAggregate
{
    /// <summary>
    /// 服务产品（服务属性的上级）
    /// </summary>
    public partial class ServiceProduct
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 服务属性（服务产品下的服务项目）
    /// </summary>
    public partial class ServiceProperty
    {
        public int Id { get; set; }

        public int ServiceTypeId { get; set; }

        public string Name { get; set; }

        /// <summary>所属服务产品</summary>
        public int Product_Id { get; set; }

        public ServiceProduct ServiceProduct { get; set; }

        public bool IsDelete { get; set; }

        public List<ServicePropertyPrice> ServicePropertyPrices { get; set; } = new List<ServicePropertyPrice>();

        public List<RewardConfiguration> RewardConfigurations { get; set; } = new List<RewardConfiguration>();
    }

    /// <summary>
    /// 服务属性的价格
    /// </summary>
    public class ServicePropertyPrice
    {
        public int Id { get; set; }

        public int ServicePropertyId { get; set; }

        public ServicePriceTypeEnum? PriceType { get; set; }

        /// <summary>默认价格（面议时为起步价）</summary>
        public decimal? DefaultPrice { get; set; }

        /// <summary>
        /// Nullable, so a price may have no unit. UOM is the navigation property for the same link.
        /// </summary>
        public int? UOMId { get; set; }

        public UOM UOM { get; set; }
    }

    /// <summary>
    /// 奖励配置
    /// </summary>
    public class RewardConfiguration
    {
        /// <summary>
        /// Named ID, not Id as on the other classes.
        /// </summary>
        public int ID { get; set; }

        public int ServicePropertyId { get; set; }

        public RewardTriggerEnum RewardTrigger { get; set; }

        /// <summary>可领奖励的用户类型（UserTypeEnum 数值，逗号分隔）</summary>
        public string Receiver { get; set; }

        public decimal Amount { get; set; }

        /// <summary>订单价格门槛，空为不限</summary>
        public decimal? OrderPrice { get; set; }

        /// <summary>
        /// Gives the comparison to apply against OrderPrice. Both are nullable.
        /// </summary>
        public GreaterLessEqualEnum? GLE { get; set; }

        /// <summary>
        /// Kept separate from IsDelete, so a rule can be offline without being deleted.
        /// </summary>
        public OnOffLineEnum Status { get; set; }

        public DateTime CreateDateTime { get; set; }

        public bool IsDelete { get; set; }
    }
}
