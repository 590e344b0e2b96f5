/*
 * The response for the WeChat shop order list. It carries the refund summary for the page (count
 * and amount of untreated refunds) and the list of order rows, with every row value except the
 * type id preformatted.
 */
using System.Collections.Generic;

namespace Queries.Api.Merchant.MerchantWxOrder
{
    /// <summary>
    /// 门店订单列表及统计
    /// </summary>
    public class MerchantOrderListResponse
    {
        /// <summary>待处理的退款统计</summary>
        public MerchantOrderRefundData refund { get; set; }

        /// <summary>
        /// Starts empty, so a MerchantNotExists reply still has [] for list; refund stays null in
        /// that case.
        /// </summary>
        public List<MerchantOrderListResponseData> list { get; set; } = new List<MerchantOrderListResponseData>();
    }

    /// <summary>
    /// 待处理的退款：笔数与金额
    /// </summary>
    public class MerchantOrderRefundData
    {
        /// <summary>
        /// The number of untreated refunds on the orders in this page.
        /// </summary>
        public int partnumber { get; set; }

        /// <summary>
        /// The sum of those refunds' amounts; it is 0 when there are none.
        /// </summary>
        public decimal partamount { get; set; }
    }

    /// <summary>
    /// 门店订单列表的一行
    /// </summary>
    public class MerchantOrderListResponseData
    {
        /// <summary>订单ID</summary>
        public string id { get; set; }

        /// <summary>订单状态（数值）</summary>
        public string status { get; set; }

        public string create_time { get; set; }

        /// <summary>订单金额</summary>
        public string amount { get; set; }

        /// <summary>订单状态说明</summary>
        public string order_type { get; set; }

        /// <summary>接单时间（未接单为下单时间）</summary>
        public string checked_time { get; set; }

        /// <summary>服务大类</summary>
        public string service_type_name { get; set; }

        /// <summary>
        /// 0 when the order's top-level service type could not be found.
        /// </summary>
        public int service_type_id { get; set; }
    }
}
