/*
 * Lists the codes used in merchant money movement: settlement trade types, payment channels,
 * refund review states, service levels, photo types and worker gender, each with its Chinese label
 * in a Description attribute.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 商户结算的交易方式
    /// </summary>
    public enum TradeTypeEnum
    {
        [Description("余额")]
        Balance = 1,
        /// <summary>
        /// Withdrawals is an alias of Balance, so both are 1 and a stored 1 cannot show which name
        /// was meant.
        /// </summary>
        [Description("余额")]
        Withdrawals = Balance,
        [Description("钱包")]
        Wallet = 2,
        [Description("订单支付")]
        OrderPay = 3,
        [Description("手动扣款")]
        ManualDecrease = 4,
        [Description("手动入账")]
        ManualIncome = 5,
        /// <summary>
        /// OrderIncome shares 3 with OrderPay but has a different Description, so text found from
        /// the number alone cannot tell 订单支付 from 订单收入.
        /// </summary>
        [Description("订单收入")]
        OrderIncome = OrderPay,
        [Description("订单退款")]
        OrderRefund = 6,
    }

    /// <summary>
    /// 收付款渠道
    /// </summary>
    public enum ChannelTypeEnum
    {
        [Description("微信")]
        WECHATPAY = 1,
        [Description("支付宝")]
        ALIPAY = 2,
        [Description("银联")]
        UNIONPAY = 3,
        [Description("快捷支付")]
        QUICKPAY = 4,
        [Description("微信转账")]
        WECHATPAYTRANSFER = 5,
        [Description("支付宝转账")]
        ALIPAYTRANSFER = 6,
    }

    /// <summary>
    /// 支付退款的审核状态
    /// </summary>
    public enum RefundCheckStatusEnum
    {
        /// <summary>
        /// Waiting is 0, so an unset field reads as awaiting review.
        /// </summary>
        [Description("待审核")]
        Waiting = 0,
        [Description("审核通过")]
        Passed = 1,
        [Description("审核拒绝")]
        Refused = 2,
        [Description("已退款")]
        Refunded = 3,
    }

    /// <summary>
    /// 服务等级
    /// </summary>
    public enum BusinessLevelEnum
    {
        [Description("高级")]
        高级 = 1,
        [Description("优质")]
        优质 = 2,
        [Description("合格")]
        合格 = 3,
    }

    /// <summary>
    /// 照片类型
    /// </summary>
    public enum PhotoTypeEnum
    {
        [Description("头像")]
        HEADIMG = 1,
    }

    /// <summary>
    /// 工人性别
    /// </summary>
    public enum WorkerGenderEnum
    {
        [Description("男")]
        MALE = 1,
        [Description("女")]
        FEMALE = 2,
    }
}
