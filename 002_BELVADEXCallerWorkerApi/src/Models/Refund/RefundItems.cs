/*
 * Models for refunds: a refund reason as a name and value, a refund waiting for review, and a
 * refund history entry. _refundHistoryItem holds the same history fields in typed form, with an
 * int id, a bool result, a nullable time and an int type. It is used while two kinds of refund are
 * merged, before each entry becomes a string-only RefundHistoryItem.
 */
using System;

namespace BELVADEX.Caller.WorkerApi.Models
{
    /// <summary>
    /// 退款原因
    /// </summary>
    public class RefundReason
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// 待审核的退款（Type：0 订单退款，1 直付退款）
    /// </summary>
    public class RefundAduitItem
    {
        public string Id { get; set; }
        public string OrderCode { get; set; }
        public string Reason { get; set; }
        public string Remark { get; set; }
        public string Time { get; set; }
        /// <summary>
        /// Carries "0" for an order refund and "1" for a direct-payment refund, as text.
        /// </summary>
        public string Type { get; set; }
        public string Amount { get; set; }
        /// <summary>是否已确认：0 否，1 是</summary>
        public string Confirm { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// 退款历史
    /// </summary>
    public class RefundHistoryItem
    {
        public string Id { get; set; }
        public string OrderCode { get; set; }
        public string Reason { get; set; }
        public string Remark { get; set; }
        /// <summary>通过 / 不通过</summary>
        public string Result { get; set; }
        public string Time { get; set; }
        public string Type { get; set; }
        public string Amount { get; set; }
    }

    /// <summary>
    /// 退款历史（查询中合并两种退款用）
    /// </summary>
    public class _refundHistoryItem
    {
        /// <summary>
        /// Typed counterpart of RefundHistoryItem, so merged rows can still be compared or sorted
        /// by Time before their values are turned into strings.
        /// </summary>
        public int Id { get; set; }
        public string OrderCode { get; set; }
        public string Reason { get; set; }
        public string Remark { get; set; }
        public bool Reuslt { get; set; }
        /// <summary>
        /// Nullable, so a refund with no recorded time can still be merged.
        /// </summary>
        public DateTime? Time { get; set; }
        public int Type { get; set; }
        public string Amount { get; set; }
    }
}
