/*
 * Links a settlement to its service order through a nullable Guid OrderId and a navigation
 * property.
 */
using System;
using DomainModel.Aggregate.OrderAggregate;

namespace DomainModel.Aggregate
{
    public partial class WorkerSettlement
    {
        /// <summary>结算的订单</summary>
        public Guid? OrderId { get; set; }

        public ServiceOrder Order { get; set; }
    }
}
