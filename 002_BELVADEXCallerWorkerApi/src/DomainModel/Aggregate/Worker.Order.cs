using System.Collections.Generic;
using DomainModel.Contract;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Worker : IWorker
    {
        /// <summary>是否启用</summary>
        public bool IsEnable { get; set; } = true;

        /// <summary>累计接单数</summary>
        public int OrderCount { get; set; }

        /// <summary>接单量排名（超过的师傅比例，0-1）</summary>
        public double OrderTop { get; set; }

        /// <summary>默认分成比例</summary>
        public decimal Rake { get; set; }
    }
}
