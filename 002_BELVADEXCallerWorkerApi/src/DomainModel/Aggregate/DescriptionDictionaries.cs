/*
 * Holds keyed text entries, and the second class adds a service type. Both carry PastTime for
 * picking the newest value of a key.
 */
using System;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 多文字描述
    /// </summary>
    public class DescriptionDictionariesItem
    {
        public int Id { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>发布时间，同一个 Key 取最新的</summary>
        public DateTime PastTime { get; set; }
    }

    /// <summary>
    /// 按服务分类的多文字描述
    /// </summary>
    public partial class NewDescriptionDictionariesItem
    {
        public int Id { get; set; }

        /// <summary>
        /// A string here, unlike the int ServiceTypeId on other classes.
        /// </summary>
        public string ServiceTypeId { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public DateTime PastTime { get; set; }
    }
}
