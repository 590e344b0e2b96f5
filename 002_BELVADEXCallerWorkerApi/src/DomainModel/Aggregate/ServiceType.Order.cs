using System.Collections.Generic;

namespace DomainModel.Aggregate
{
    public partial class ServiceType
    {
        /// <summary>服务配置（计价方式）</summary>
        public List<ServiceConfiguration> ServiceConfigurations { get; set; } = new List<ServiceConfiguration>();
    }
}
