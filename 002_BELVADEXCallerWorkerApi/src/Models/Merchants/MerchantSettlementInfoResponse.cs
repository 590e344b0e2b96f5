using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    public class MerchantSettlementInfoListResponse
    {
        /// <summary>
        /// List starts empty so an empty result serialises as [] rather than null.
        /// </summary>
        public MerchantSettlementInfoListResponse()
        {
            List = new List<MerchantSettlementInfoResponse>();
        }
        public List<MerchantSettlementInfoResponse> List { get; set; }
    }

    public class MerchantSettlementInfoResponse
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 结算业务描述
        /// </summary>
        public string TradeType { get; set; }
        /// <summary>
        /// 结算类型描述 收入/支出
        /// </summary>
        public string SettlementType { get; set; }
        /// <summary>
        /// 结算时间
        /// </summary>
        public string SettlementTime { get; set; }
        /// <summary>
        /// 是否正负 是/否
        /// </summary>
        public string IsMinus { get; set; }
        /// <summary>
        /// 订单总额
        /// </summary>
        public string TotalPrice { get; set; }

        /// <summary>
        /// 结算金额
        /// </summary>
        public string SettlementAmount { get; set; }
        /// <summary>
        /// 结算状态 
        /// </summary>
        public string StatusNote { get; set; }
        /// <summary>
        /// 结算状态计数 
        /// </summary>
        public string IsSettled { get; set; }
    }

    /// <summary>
    /// Detail view adds bill, payment and reward or penalty fields to the list-row fields.
    /// </summary>
    public partial class MerchantSettlementDetailResponse : MerchantSettlementInfoResponse
    {
        /// <summary>
        /// 票据编号
        /// </summary>
        public string BillNumber { get; set; }
        /// <summary>
        /// 交易凭证
        /// </summary>
        public string TradeNo { get; set; }
        /// <summary>
        /// 结算说明
        /// </summary>
        public string TradeNote { get; set; }
        /// <summary>
        /// 支付方式 在线支付/线下支付
        /// </summary>
        public string PaymentMode { get; set; }
        /// <summary>
        /// 提成金额
        /// </summary>
        public string PercentageAmount { get; set; }

        /// <summary>
        /// 退款金额
        /// </summary>
        public string RefundAmount { get; set; }
        /// <summary>
        /// 其它收支 默认0
        /// </summary>
        public string OtherInfo { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// 赏罚明细原因
        /// </summary>
        public string RewardOrPunishmentReason { get; set; }
    }
}
