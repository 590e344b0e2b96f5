/*
 * Adds the trade amount, time and success flag to MerchantSettlement. TradeAmount is non-nullable,
 * unlike SettlementAmount.
 */
using System;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户结算记录（订单的收支）
    /// </summary>
    public partial class MerchantSettlement
    {
        /// <summary>交易金额（正数，方向看 IsMinus）</summary>
        public decimal TradeAmount { get; set; }

        public DateTime TradeTime { get; set; }

        /// <summary>交易是否成功</summary>
        public bool IsSuccess { get; set; }
    }
}
