/*
 * Background jobs that report order progress to an external platform through ThirdPaPlatform.Send.
 * ThirdPaJob<TArgs> keeps the API name each subclass passes to its constructor. On Execute it
 * flattens the args object into a string dictionary keyed by property name. Each concrete job only
 * fixes that name and declares its args class, whose lower camel case property names are what get
 * sent as field names.
 */
using System.Collections.Generic;
using BELVADEX.Caller.Framework.Jobs;
using Hangfire.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace WebApiCommon.Jobs
{
    /// <summary>
    /// 把订单进度同步给订单来源的第三方平台
    /// </summary>
    public abstract class ThirdPaJob<TArgs> : IBackgroundJob<TArgs>
    {
        /// <summary>
        /// The API name sent with every call, fixed by each subclass.
        /// </summary>
        private readonly string api;

        protected ThirdPaJob(string api)
        {
            this.api = api;
        }

        public void Execute(PerformContext context, TArgs args)
        {
            var fields = new Dictionary<string, string>();
            // Each property that Json.NET serializes from args becomes one field under its own
            // name.
            foreach (var property in JObject.FromObject(args).Properties())
            {
                // Serializing with Formatting.None and trimming the quotes turns strings into bare
                // text and numbers into digits. For example, orderId "A1" sends A1 and price 120
                // sends 120. A null value becomes the text null.
                fields[property.Name] = property.Value.ToString(Formatting.None).Trim('"');
            }
            ThirdPaPlatform.Send(api, fields);
        }
    }

    /// <summary>师傅接单</summary>
    public class ThirdPaWorkerReceiptOrderJob : ThirdPaJob<ThirdPaWorkerReceiptOrderJob.ThirdPaWorkerReceiptOrderJobArgs>
    {
        public ThirdPaWorkerReceiptOrderJob() : base("worker_receipt_order") { }

        public class ThirdPaWorkerReceiptOrderJobArgs
        {
            public string orderId { get; set; }
            public string workerId { get; set; }
            public string workerName { get; set; }
            public string workerPhone { get; set; }
        }
    }

    /// <summary>商户接单</summary>
    public class ThirdPaMerchantReceiptOrderJob : ThirdPaJob<ThirdPaMerchantReceiptOrderJob.ThirdPaMerchantReceiptOrderJobArgs>
    {
        public ThirdPaMerchantReceiptOrderJob() : base("merchant_receipt_order") { }

        public class ThirdPaMerchantReceiptOrderJobArgs
        {
            public string orderId { get; set; }
            public string merchantId { get; set; }
            public string merchantName { get; set; }
            public string merchantPhone { get; set; }
        }
    }

    /// <summary>师傅报价</summary>
    public class ThirdPaUpdateOrderQuotedPriceJob : ThirdPaJob<ThirdPaUpdateOrderQuotedPriceJob.ThirdPaUpdateOrderQuotedPriceJobArgs>
    {
        public ThirdPaUpdateOrderQuotedPriceJob() : base("update_order_quoted_price") { }

        public class ThirdPaUpdateOrderQuotedPriceJobArgs
        {
            public string orderId { get; set; }
            /// <summary>
            /// price and nums are int, so they are sent as bare digits with no decimal part, e.g.
            /// 8800 and 2.
            /// </summary>
            public int price { get; set; }
            public int nums { get; set; }
        }
    }

    /// <summary>服务完成</summary>
    public class ThirdPaUpdateOrderServiceFinishJob : ThirdPaJob<ThirdPaUpdateOrderServiceFinishJob.ThirdPaUpdateOrderServiceFinishJobArgs>
    {
        public ThirdPaUpdateOrderServiceFinishJob() : base("update_order_service_finish") { }

        public class ThirdPaUpdateOrderServiceFinishJobArgs
        {
            public string orderId { get; set; }
        }
    }

    /// <summary>开始上门</summary>
    public class ThirdPaUpdateOrderStartVisitJob : ThirdPaJob<ThirdPaUpdateOrderStartVisitJob.ThirdPaUpdateOrderStartVisitJobArgs>
    {
        public ThirdPaUpdateOrderStartVisitJob() : base("update_order_start_visit") { }

        public class ThirdPaUpdateOrderStartVisitJobArgs
        {
            public string orderId { get; set; }
        }
    }

    /// <summary>开始服务</summary>
    public class ThirdPaUpdateOrderStartServiceJob : ThirdPaJob<ThirdPaUpdateOrderStartServiceJob.ThirdPaUpdateOrderStartServiceJobArgs>
    {
        public ThirdPaUpdateOrderStartServiceJob() : base("update_order_start_service") { }

        public class ThirdPaUpdateOrderStartServiceJobArgs
        {
            public string orderId { get; set; }
        }
    }
}
