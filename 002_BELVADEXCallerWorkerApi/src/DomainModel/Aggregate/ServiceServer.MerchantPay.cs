/*
 * Models the service catalogue opened by business level: a ServiceServer item with its levels,
 * child items and categories, each category listing its pricing types. Per the class description,
 * top-level items have ParentId 0, and ChildServices holds items whose ParentId points back.
 * Nothing here builds that tree, so ChildServices is null unless assigned, while Level and
 * ServiceCategories start empty.
 */
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 按服务等级开放的服务项目（ParentId 为 0 的是大类，其下为子项目）
    /// </summary>
    public class ServiceServer
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>图标路径</summary>
        public string IconPath { get; set; }

        /// <summary>状态（1 启用）</summary>
        public int Status { get; set; }

        /// <summary>服务内容</summary>
        public string Context { get; set; }

        public bool IsClosed { get; set; }

        public bool IsDeleted { get; set; }

        public string Remark { get; set; }

        /// <summary>展示价格</summary>
        public decimal? ShowPrice { get; set; }

        public int ParentId { get; set; }

        /// <summary>排序（大的在前）</summary>
        public int Priority { get; set; }

        /// <summary>开放的服务等级</summary>
        public List<BusinessLevelEnum> Level { get; set; } = new List<BusinessLevelEnum>();

        /// <summary>子项目（ParentId 指向本项目）</summary>
        public List<ServiceServer> ChildServices { get; set; }

        /// <summary>
        /// Categories link back to their item by ServiceServerId, and each pricing type links to
        /// its category by ServiceCategoryId.
        /// </summary>
        public List<ServiceCategory> ServiceCategories { get; set; } = new List<ServiceCategory>();
    }

    /// <summary>
    /// 服务项目的分类
    /// </summary>
    public class ServiceCategory
    {
        public int Id { get; set; }

        public int ServiceServerId { get; set; }

        public List<BusinessPayTypeInfo> BusinessPayTypeInfos { get; set; } = new List<BusinessPayTypeInfo>();
    }

    /// <summary>
    /// 分类的计价方式
    /// </summary>
    public class BusinessPayTypeInfo
    {
        public int Id { get; set; }

        public int ServiceCategoryId { get; set; }

        /// <summary>是否整单计价</summary>
        public bool IsWhole { get; set; }
    }
}
