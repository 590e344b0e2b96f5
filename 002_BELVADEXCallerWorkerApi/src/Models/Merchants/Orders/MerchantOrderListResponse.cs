/*
 * Wraps merchant order entries for a list response, with OrderCount computed from the current list
 * size as a string; setting OrderList to null makes reading OrderCount throw.
 */
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// 订单列表响应
    /// </summary>
    public class MerchantOrderListResponse
    {
        public List<MerchantOrderResponse> OrderList { get; set; }

        public string OrderCount => OrderList.Count.ToString();

        public MerchantOrderListResponse()
        {

            OrderList = new List<MerchantOrderResponse>();
        }

    }
}
