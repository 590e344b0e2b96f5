/*
 * Holds enums for how an order was cancelled, the state of each per-payment refund line and the
 * merchant status code, labelled with Description text.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 取消订单的方式
    /// </summary>
    public enum CancelOrderEnum
    {
        [Description("商家强制退款")]
        MerchantForceRefund = 1,
    }

    /// <summary>
    /// 退款明细（每笔支付的退款）的状态
    /// </summary>
    public enum OrderReundStatus
    {
        /// <summary>
        /// The first value is 0, so a new refund line defaults to waiting.
        /// </summary>
        [Description("待退款")]
        RefundWaitk = 0,
        [Description("已退款")]
        Refunded = 1,
        [Description("退款失败")]
        RefundFail = 2,
    }

    /// <summary>
    /// 状态（Merchant.Status 按数值比较：1 为正常）
    /// </summary>
    public enum StatusEnum
    {
        [Description("正常")]
        正常 = 1,
    }
}
