/*
 * Extends ServiceType with merchant-facing fields: whether it accepts orders, two icons, a parent
 * reached through the IServiceType contract and its service configurations. It also adds a
 * freezing period in days to configurations and a note to dictionary items.
 */
using System.Collections.Generic;
using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    public partial class ServiceType : IServiceType
    {
        /// <summary>是否接单</summary>
        public bool AcceptOrder { get; set; }

        public string Icon1 { get; set; }

        public string Icon2 { get; set; }

        /// <summary>上级服务类型</summary>
        public IServiceType Parent { get; set; }

        public List<ServiceConfiguration> ServiceConfigurations { get; set; } = new List<ServiceConfiguration>();
    }

    public partial class ServiceConfiguration
    {
        /// <summary>冻结期（天）</summary>
        public int FreezingPeriodDays { get; set; }
    }

    public partial class NewDescriptionDictionariesItem
    {
        /// <summary>备注</summary>
        public string Note { get; set; }
    }
}
