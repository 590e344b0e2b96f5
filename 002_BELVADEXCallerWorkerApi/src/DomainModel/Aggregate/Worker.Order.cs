using System.Collections.Generic;
using DomainModel.Contract;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Worker : IWorker
    {
        /// <summary>审核状态（WorkerStatus：1 已审核）</summary>
        public int Status { get; set; } = WorkerStatus.Verified;

        /// <summary>是否启用</summary>
        public bool IsEnable { get; set; } = true;

        /// <summary>累计接单数</summary>
        public int OrderCount { get; set; }

        /// <summary>接单量排名（超过的师傅比例，0-1）</summary>
        public double OrderTop { get; set; }

        /// <summary>默认分成比例</summary>
        public decimal Rake { get; set; }

        /// <summary>师傅开通的服务（工种与价格）</summary>
        public List<WorkerService> Services { get; set; } = new List<WorkerService>();
    }

    /// <summary>
    /// 师傅开通的服务
    /// </summary>
    public class WorkerService
    {
        public int Id { get; set; }

        public int WorkerId { get; set; }

        public int ServiceTypeId { get; set; }

        /// <summary>师傅的服务单价</summary>
        public decimal Price { get; set; }

        public ServicePriceTypeEnum? PriceType { get; set; }

        public PriceCalcuTypeEnum PriceCalcuType { get; set; }

        /// <summary>该服务的分成比例</summary>
        public decimal? ServiceTypeSettleRatio { get; set; }
    }
}
