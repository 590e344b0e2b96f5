using System;

namespace DomainModel.Aggregate.EvaluationAggregate
{
    /// <summary>
    /// 客户对订单的评价
    /// </summary>
    public class Evaluation
    {
        public int Id { get; set; }

        /// <summary>被评价的服务者 UserId</summary>
        public int OwnerId { get; set; }

        public string Content { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
