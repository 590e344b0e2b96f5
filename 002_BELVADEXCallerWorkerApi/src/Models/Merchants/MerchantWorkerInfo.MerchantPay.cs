/*
 * Models for a merchant's workers, the services open to them, and their certificates and tags.
 * MerchantWorkerInfo carries one worker's list and detail fields, including lists of WokeType,
 * WorkerCert and MerchantWorkerTagItem. The partial MerchantWorkerListResponse gets its List of
 * workers from this file, and that list starts empty. Because the other part of that class sets
 * the JSON attribute that drops null values, List is still written out. NewServiceInfo groups the
 * services by service level, and MerchantWorkerService is one sub-item of a service, with its
 * price and pricing mode.
 */
using System.Collections.Generic;
using DomainModel.Enum;
using BELVADEX.Caller.WorkerApi.Framework.QueryModel.Merchants;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 商户的工人（工人列表、工人详细信息）
    /// </summary>
    public partial class MerchantWorkerInfo
    {
        /// <summary>
        /// Nothing is initialized, so ServiceTypes, Certs and Tags stay null until they are
        /// assigned.
        /// </summary>
        public MerchantWorkerInfo()
        {
        }

        /// <summary>工人Id</summary>
        public string Id { get; set; }

        /// <summary>头像</summary>
        public string Photo { get; set; }

        public string UserName { get; set; }

        /// <summary>服务城市（逗号分隔）</summary>
        public string ServiceCity { get; set; }

        /// <summary>
        /// The gender is an enum value, not display text.
        /// </summary>
        public WorkerGenderEnum Sex { get; set; }

        /// <summary>工龄</summary>
        public int WorkAge { get; set; }

        public string Mobile { get; set; }

        /// <summary>个人/企业</summary>
        public string WorkType { get; set; }

        /// <summary>工人认证类型（1 个人，2 企业）</summary>
        public int WorkerCertType { get; set; }

        /// <summary>公司名称</summary>
        public string CompanyName { get; set; }

        /// <summary>公司Id（企业工人没有公司时为 -1）</summary>
        public int CompanyId { get; set; }

        /// <summary>技术等级</summary>
        public int Level { get; set; }

        /// <summary>是否关闭接单（1 关闭）</summary>
        public int IsClosed { get; set; }

        /// <summary>是否接单（1 接单，0 未接单）</summary>
        public string AcceptOrder { get; set; }

        /// <summary>简介</summary>
        public string Remark { get; set; }

        /// <summary>评分</summary>
        public double Score { get; set; }

        /// <summary>服务工种</summary>
        public List<WokeType> ServiceTypes { get; set; }

        /// <summary>工人证书</summary>
        public List<WorkerCert> Certs { get; set; }

        /// <summary>服务标签</summary>
        public List<MerchantWorkerTagItem> Tags { get; set; }
    }

    /// <summary>
    /// 工种
    /// </summary>
    public class WokeType
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// 工人证书
    /// </summary>
    public class WorkerCert
    {
        public string Name { get; set; }

        /// <summary>工种名称</summary>
        public string ServerType { get; set; }

        /// <summary>
        /// The numeric id that goes with the ServerType name.
        /// </summary>
        public int ServerTypeId { get; set; }

        /// <summary>上级工种</summary>
        public int WorkType { get; set; }

        public string Url { get; set; }
    }

    /// <summary>
    /// 工人标签
    /// </summary>
    public class MerchantWorkerTagItem
    {
        public string Name { get; set; }
    }

    public partial class MerchantWorkerListResponse
    {
        /// <summary>工人列表</summary>
        public List<MerchantWorkerInfo> List { get; set; } = new List<MerchantWorkerInfo>();
    }

    public partial class NewServiceInfo
    {
        /// <summary>按服务等级开放的服务（大类及其子项目）</summary>
        public List<WorkerServiceInfo> List { get; set; }
    }

    /// <summary>
    /// 服务子项目
    /// </summary>
    public class MerchantWorkerService
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Context { get; set; }

        /// <summary>说明</summary>
        public string Info { get; set; }

        /// <summary>
        /// A preformatted string, not a number.
        /// </summary>
        public string Price { get; set; }

        /// <summary>计价方式：0 整单计价，1 按项计价</summary>
        public int PriceType { get; set; }
    }
}
