/*
 * Defines user types, application states and audit templates. ApplicationFormsStatusEnum has eight
 * distinct values, 0 to 7, and many aliases that rename an existing state. An alias stores the
 * same number as its target, so Agree, Passed and Success are one value.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum UserType
    {
        [Description("客户")]
        Client = 1,
        [Description("师傅")]
        Worker = 2,
        /// <summary>
        /// Client, Worker and Merchant are 1 to 3. Zero is unnamed, so a UserType field left at its
        /// default holds no listed type.
        /// </summary>
        [Description("商户")]
        Merchant = 3,
    }

    /// <summary>
    /// 申请单状态
    /// </summary>
    public enum ApplicationFormsStatusEnum
    {
        /// <summary>
        /// Applying is 0, so any entity whose status was never set reads as Applying.
        /// </summary>
        [Description("申请中")]
        Applying = 0,
        [Description("已通过")]
        Success = 1,
        [Description("已拒绝")]
        Refused = 2,
        [Description("审核中")]
        Auditing = 3,
        [Description("人事档案审核中")]
        PersonnelFilesReview = 4,
        [Description("审核未通过")]
        AuditFailure = 5,
        [Description("已撤销")]
        Revoke = 6,
        /// <summary>
        /// Every alias repeats its target's Description text, so whichever alias a value resolves
        /// to, the Description on that name reads the same.
        /// </summary>
        [Description("审核中")]
        审核中 = Auditing,
        /// <summary>
        /// Converting a value back to a name, as ToString does, may return any of its aliases, so
        /// code matching states should compare values, not names.
        /// </summary>
        [Description("已通过")]
        审核通过 = Success,
        [Description("审核中")]
        AwaitingAudit = Auditing,
        [Description("人事档案审核中")]
        AuditAchieve = PersonnelFilesReview,
        [Description("审核未通过")]
        AuditFail = AuditFailure,
        [Description("已通过")]
        Done = Success,
        // 订单退款单的状态（Order 部分）：退款历史按数值 2 认作“通过”
        [Description("申请中")]
        UnderReview = Applying,
        [Description("申请中")]
        Wait = Applying,
        [Description("已通过")]
        Agree = Success,
        [Description("已通过")]
        Passed = Success,
        [Description("已通过")]
        ApplySuccess = Success,
        [Description("已拒绝")]
        Refund = Refused,
        [Description("审核中")]
        BeingProcessed = Auditing,
        [Description("审核未通过")]
        Review = AuditFailure,
        /// <summary>
        /// The only member in the alias block with a new value; 7 sits just above Revoke (6).
        /// </summary>
        [Description("退款涉及异常")]
        退款涉及异常 = 7,
        // 商户抢单（MerchantPay 部分）：退款已通过的订单不再可抢
        [Description("已通过")]
        Audit_Pass = Success,
        // 订单退款单（MerchantOrder 部分）的叫法
        [Description("申请中")]
        WaitingForAudit = Applying,
        [Description("申请中")]
        Untreated = Applying,
        [Description("已通过")]
        Ratification = Success,
        // 微信读单（MerchantWx）：待商户处理的退款单为申请中，商户同意后为已通过（退款任务退完记退款时间），拒绝为审核未通过
        [Description("申请中")]
        Pending = Applying,
        [Description("申请中")]
        UnApplligation = Applying,
        [Description("已通过")]
        已退款 = Success,
        [Description("审核中")]
        ToBeConfined = Auditing,
    }

    /// <summary>
    /// 审核模版
    /// </summary>
    public enum AuditTemplateEnum
    {
        [Description("工人注册审核")]
        WorkerRegisterAudit = 1,
        [Description("工人作品标签审核")]
        ManWorkerWorkTagAudit = 2,
        [Description("提现审核")]
        WithdrawAccount = 3,
        [Description("商户注册审核")]
        MerchantRegisterAudit = 4,
        [Description("商户标签审核")]
        MerchantTagAudit = 21,
        /// <summary>
        /// An alias of WorkerRegisterAudit, so both names are the value 1. MerchantTagAudit at 21
        /// leaves 5 to 20 unnamed.
        /// </summary>
        [Description("工人注册审核")]
        WorkerRegistAudit = WorkerRegisterAudit,
    }
}
