/*
 * Returns an order count string and the pending orders open for grabbing. Orders starts empty, and
 * OrderCount stays null until set.
 */
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 抢订单列
    /// </summary>
    public class MerchantScrambleOrderListResponse
    {
        /// <summary>
        /// 我的订单数
        /// </summary>
        public string OrderCount { set; get; }

        public List<MerchantPendingOrder> Orders { set; get; }

        public MerchantScrambleOrderListResponse()
        {
            Orders = new List<MerchantPendingOrder>();
        }
    }
}
