/*
 * Records one operation on a service order, stamped with the operator and the local time when it
 * is built.
 */
using System;
using DomainModel.Enum;

namespace DomainModel.Aggregate.OperatingRecordAggregate
{
    /// <summary>
    /// 订单操作记录
    /// </summary>
    public class OperatingRecord
    {
        /// <summary>
        /// The parameterless constructor is protected, so code outside the type hierarchy must use
        /// the full constructor.
        /// </summary>
        protected OperatingRecord()
        {
        }

        public OperatingRecord(User user, string operatorName, string content, OrderOperatingEnum operatingType)
        {
            // A null user gives a null OperatorId while OperatorName is still stored.
            // ServiceOrderId is not set here and stays Guid.Empty until it is assigned.
            OperatorId = user?.UserId;
            OperatorName = operatorName;
            Content = content;
            OperatingType = operatingType;
            CreateTime = DateTime.Now;
        }

        public int Id { get; set; }

        public Guid ServiceOrderId { get; set; }

        public int? OperatorId { get; set; }

        public string OperatorName { get; set; }

        public string Content { get; set; }

        public OrderOperatingEnum OperatingType { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
