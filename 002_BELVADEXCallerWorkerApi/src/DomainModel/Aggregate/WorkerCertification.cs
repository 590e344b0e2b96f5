/*
 * Defines a worker type with its certification requirements, a worker's certification application
 * against such a type, and the Agent record. An application stores the applicant's name, id
 * number, identity-card image file names, the conditions filled in, team settings and a submit
 * date, and it moves through ApplicationFormsStatus. Every entity here carries an IsDelete
 * soft-delete flag.
 */
using System;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 工种类型
    /// </summary>
    public class WorkerSystemType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>认证条件</summary>
        public string AdditionalConditions { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 师傅认证申请
    /// </summary>
    public partial class WorkerCertification
    {
        public int Id { get; set; }

        public int WorkerId { get; set; }

        /// <summary>
        /// Nullable, so an application can exist with no worker type chosen and no type to load.
        /// </summary>
        public int? WorkerSystemTypeId { get; set; }

        public WorkerSystemType WorkerSystemType { get; set; }

        public string RealName { get; set; }

        public string IdNumber { get; set; }

        /// <summary>身份证正面照文件名</summary>
        public string IDFrontImg { get; set; }

        /// <summary>身份证反面照文件名</summary>
        public string IDMaskImage { get; set; }

        /// <summary>所填写的附加认证条件（逗号分隔）</summary>
        public string AdditionalConditions { get; set; }

        /// <summary>是否已经授权</summary>
        public bool IsEntrust { get; set; }

        /// <summary>是否组长</summary>
        public bool Leader { get; set; }

        /// <summary>团队名称</summary>
        public string GroupName { get; set; }

        /// <summary>屏蔽设置</summary>
        public string ScreenType { get; set; }

        public DateTime SubmitDate { get; set; }

        public ApplicationFormsStatusEnum ApplicationFormsStatus { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 代理商（业务）
    /// </summary>
    public partial class Agent
    {
        public int Id { get; set; }

        /// <summary>代理商编码，ZJSH 为总部</summary>
        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// IsEnable and IsDelete are independent flags, so an agent can be disabled without being
        /// deleted.
        /// </summary>
        public bool IsEnable { get; set; }

        public bool IsDelete { get; set; }
    }
}
