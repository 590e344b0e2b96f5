/*
 * One row of the worker list shown when dispatching an order. The JSON attribute drops any member
 * whose value is null. Because every field here is nullable, only the fields a query sets appear
 * in the output, and the class can serve several list shapes.
 */
using System;
using Newtonsoft.Json;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 派单工人列表的一行（只在设置时输出）
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class MerchantWorkerListResponse
    {
        /// <summary>
        /// Nullable like the rest of the fields, so a row without an id leaves the key out of the
        /// JSON entirely.
        /// </summary>
        public int? Id { get; set; }

        /// <summary>登录名</summary>
        public string User { get; set; }

        public string WorkerName { get; set; }

        public string Mobile { get; set; }

        public DateTime? LastLoginTime { get; set; }

        public string ServiceStatus { get; set; }

        public decimal? ServicePrice { get; set; }

        public int? CreditPoints { get; set; }

        public string City { get; set; }

        public decimal? TotalCost { get; set; }

        public string HeadImgUrl { get; set; }
    }
}
