/*
 * Wraps a list of orders, with the counts held as strings.
 */
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    public class OrderListResponse
    {
        /// <summary>
        /// OrderList starts empty, so adding to a new instance needs no null check.
        /// </summary>
        public OrderListResponse()
        {
            OrderList = new List<OrderResponse>();
        }
        public List<OrderResponse> OrderList { get; set; }
        public string OrderCount { get; set; }
        public string AcceptCount { get; set; }
        public string OrderTop { get; set; }
    }
}
