using DomainModel.Enum;

namespace DomainModel.Aggregate.EvaluationAggregate
{
    /// <summary>
    /// 评价
    /// </summary>
    public partial class Evaluation
    {
        public int Id { get; set; }

        /// <summary>被评价人（UserId）</summary>
        public int OwnerId { get; set; }

        public EvaluationOwnerTypeEnum OwnerType { get; set; }

        public bool IsDelete { get; set; }
    }
}
