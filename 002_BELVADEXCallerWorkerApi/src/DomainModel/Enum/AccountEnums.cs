/*
 * Defines account enums: settlement record types, withdrawal application states and withdrawal
 * account types. Settlement types are grouped by tens, with related kinds sharing a decade (60 to
 * 62 for recommendation payouts), and merchant kinds start at 100. None of the three enums has a
 * zero member, so default values and casts of 0 carry no name.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 结算类型（师傅收支记录；编号即 App 上的结算类型值，0 表示全部类型）
    /// </summary>
    public enum SettlementTypeEnum
    {
        [Description("订单收入")]
        OrderIncome = 10,
        [Description("退款")]
        Refund = 11,
        [Description("奖励")]
        Reward = 20,
        [Description("惩罚")]
        Punish = 30,
        [Description("电话费")]
        CallFee = 40,
        [Description("充值")]
        Recharge = 50,
        [Description("推荐注册奖励")]
        RecommendRegisterReward = 60,
        [Description("推荐抽成")]
        RecommendCommission = 61,
        [Description("推荐首单奖励")]
        RecommendFirstOrderReward = 62,
        [Description("提现")]
        Withdraw = 70,
        // 商户结算记录（MerchantPay 部分）
        [Description("订单结算")]
        NORMAL = 100,
        /// <summary>
        /// Merchant kinds run without gaps from 100 to 110.
        /// </summary>
        [Description("商户扣款")]
        Merchant_Deduct = 101,
        [Description("商户奖励")]
        Merchant_Reward = 102,
        [Description("余额提现")]
        Merchant_Balance = 103,
        [Description("手动扣款")]
        ManualDecrease = 104,
        [Description("手动入账")]
        ManualIncome = 105,
        [Description("商户充值")]
        MerchantRecharge = 106,
        [Description("线上订单保证金")]
        OnLineOrderBond = 107,
        [Description("保证金充值")]
        DepositRecharge = 108,
        [Description("补缴保证金")]
        ReplenishmentDeposit = 109,
        [Description("补缴保证金（金牌）")]
        ReplenishmentDepositGold = 110,
    }

    /// <summary>
    /// 提现申请状态（1未处理、2提现中、3提现处理成功、4提现处理失败、5已取消）
    /// </summary>
    public enum ApplyStatusEnum
    {
        [Description("未处理")]
        Doing = 1,
        [Description("提现中")]
        InDealWith = 2,
        [Description("提现处理成功")]
        Complete = 3,
        [Description("提现处理失败")]
        OperateFail = 4,
        [Description("已取消")]
        Cancel = 5,
        /// <summary>
        /// States 6 to 8 are numbered above Cancel, so a range such as value &lt;= 3 selects only
        /// 1, 2 and 3 and leaves out WaitingForAudit, Send and OperateReject.
        /// </summary>
        [Description("待审核")]
        WaitingForAudit = 6,
        [Description("已打款")]
        Send = 7,
        [Description("已驳回")]
        OperateReject = 8,
    }

    /// <summary>
    /// 提现账号类型（1支付宝，2银行卡）
    /// </summary>
    public enum UserGetMoneyTypeEnum
    {
        /// <summary>
        /// Stored as 1 or 2; any other integer cast to this type has no name.
        /// </summary>
        [Description("支付宝")]
        Alipay = 1,
        [Description("银行卡")]
        Bankcard = 2,
    }
}
