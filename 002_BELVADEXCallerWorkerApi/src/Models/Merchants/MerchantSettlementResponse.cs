using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// Every amount is preformatted text, so the app shows values without doing any arithmetic.
    /// </summary>
    public class MerchantSettlementResponse
    {
        /// <summary>
        /// 用户id
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 结算余额给商户
        /// </summary>
        public string SettlementBalance { get; set; }
        /// <summary>
        /// 可提现余额
        /// </summary>
        public string CanWithdrawBalance { get; set; }
        /// <summary>
        /// 冻结上周余额
        /// </summary>
        public string LockedBalance { get; set; }
        /// <summary>
        /// 保证金余额
        /// </summary>
        public string AssuranceBalance { get; set; }
        /// <summary>
        /// 保证金
        /// </summary>
        public string Assurance { get; set; }
        /// <summary>
        /// Number of days a balance stays frozen, sent as a string like the other amounts.
        /// </summary>
        public string FreezingPeriodDays { get; set; }
    }
}
