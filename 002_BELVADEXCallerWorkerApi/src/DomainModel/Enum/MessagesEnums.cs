/*
 * Defines account freeze state, where a message links to and what kind of message it is, each with
 * a Chinese Description label.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 账户状态
    /// </summary>
    public enum AccountStatusEnum
    {
        /// <summary>
        /// Normal is 0, so an account with no status set counts as not frozen.
        /// </summary>
        [Description("正常")]
        Normal = 0,
        [Description("冻结")]
        Frozen = 1,
    }

    /// <summary>
    /// 消息跳转类型
    /// </summary>
    public enum LinkTypeEnum
    {
        [Description("不跳转")]
        None = 0,
        [Description("网页")]
        Url = 1,
        [Description("京东支付短链接")]
        JDShortUrl = 2,
        [Description("订单结算支付链接")]
        Hbb_Settle = 3,
    }

    /// <summary>
    /// 消息类型
    /// </summary>
    public enum MessageTypeEnum
    {
        [Description("系统消息")]
        System = 1,
        [Description("订单消息")]
        Order = 2,
    }
}
