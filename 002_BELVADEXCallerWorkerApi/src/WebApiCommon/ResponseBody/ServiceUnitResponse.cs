/*
 * Response models for service pricing units. Each unit carries its name, price type, unit and
 * price bounds as text, and can hold child units, so the list forms a tree.
 */
using System.Collections.Generic;

namespace WebApiCommon.ResponseBody
{
    /// <summary>
    /// 服务计价单位列表
    /// </summary>
    public class ServiceUnitResponse
    {
        public List<ServiceUnit> ServiceUnitList { get; set; }
    }

    /// <summary>
    /// 服务计价单位
    /// </summary>
    public class ServiceUnit
    {
        public string ServiceId { get; set; }

        public string ServiceName { get; set; }

        /// <summary>计价方式</summary>
        public string PriceType { get; set; }

        /// <summary>计价单位</summary>
        public string Unit { get; set; }

        public string UnitNumber { get; set; }

        public string MaxPrice { get; set; }

        public string MinPrice { get; set; }

        /// <summary>
        /// Child units use the same type, so the nesting can go to any depth.
        /// </summary>
        public List<ServiceUnit> Children { get; set; }
    }
}
