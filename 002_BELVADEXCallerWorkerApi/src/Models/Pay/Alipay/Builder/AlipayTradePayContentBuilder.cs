/*
 * Holds the business parameters for an Alipay barcode payment, alipay.trade.pay, as a JsonBuilder
 * subclass. Validate checks only the four required fields before the request is built.
 */
namespace BELVADEX.Caller.WorkerApi.Models.Pay.Alipay.Builder
{
    /// <summary>
    /// 条码支付（alipay.trade.pay）的业务参数
    /// </summary>
    public class AlipayTradePayContentBuilder : JsonBuilder
    {
        /// <summary>
        /// Preset to "bar_code", so callers paying with a scanned code do not need to set it.
        /// </summary>
        public string scene { get; set; } = "bar_code";

        public string seller_id { get; set; }

        /// <summary>商户订单号，必填</summary>
        public string out_trade_no { get; set; }

        /// <summary>付款码，必填</summary>
        public string auth_code { get; set; }

        /// <summary>订单金额（元），必填</summary>
        public string total_amount { get; set; }

        /// <summary>订单标题，必填</summary>
        public string subject { get; set; }

        public string body { get; set; }

        public string store_id { get; set; }

        public string operator_id { get; set; }

        public string terminal_id { get; set; }

        public string timeout_express { get; set; }

        public ExtendParams extend_params { get; set; }

        public override bool Validate()
        {
            // Returns true only if out_trade_no, auth_code, total_amount and subject are all
            // non-empty. Whitespace counts as non-empty, and the other fields are never checked.
            return !string.IsNullOrEmpty(out_trade_no) && !string.IsNullOrEmpty(auth_code) && !string.IsNullOrEmpty(total_amount) && !string.IsNullOrEmpty(subject);
        }
    }
}
