using System.Collections.Generic;
using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    public partial class Worker : IWorker
    {
        /// <summary>所在区域码（行政区划代码，0 为未知）</summary>
        public int AreaCode { get; set; }
    }
}
