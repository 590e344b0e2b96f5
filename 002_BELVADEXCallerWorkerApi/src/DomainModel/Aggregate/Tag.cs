/*
 * Holds two audited application records: a Tag submitted by an owner, who is identified by OwnerId
 * together with OwnerType, and a worker registration request tied to a phone number and a
 * WorkerId. Both keep an ApplicationFormsStatus, an optional AuditFlow link and an IsDelete
 * soft-delete flag.
 */
using System;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 工作标签
    /// </summary>
    public partial class Tag
    {
        public int Id { get; set; }

        public string TagName { get; set; }

        public int OwnerId { get; set; }

        public UserType OwnerType { get; set; }

        public DateTime ApplicationFormsCreateDate { get; set; }

        /// <summary>
        /// A new instance starts as Applying, since that member is the enum's zero value.
        /// </summary>
        public ApplicationFormsStatusEnum ApplicationFormsStatus { get; set; }

        public bool IsDelete { get; set; }

        public int? AuditFlowId { get; set; }

        public AuditFlow AuditFlow { get; set; }

        /// <summary>排序</summary>
        public int OrderBy { get; set; }

        /// <summary>拒绝原因</summary>
        public string Remark { get; set; }
    }

    /// <summary>
    /// 工人注册申请
    /// </summary>
    public partial class WorkerRegisterApplicationForms
    {
        public int Id { get; set; }

        public int? AuditFlowId { get; set; }

        public AuditFlow AuditFlow { get; set; }

        public bool IsDelete { get; set; }

        public DateTime ApplicationFormsCreateDate { get; set; }

        public string PhoneNumber { get; set; }

        public int WorkerId { get; set; }

        public ApplicationFormsStatusEnum ApplicationFormsStatus { get; set; }
    }
}
