/*
 * Holds the fields of a WeChat Pay payment request, named in snake_case like its keys.
 */
using System.Web;
using System.Xml.Serialization;

namespace BELVADEX.Caller.WorkerApi.Models.Pay.Wxpay.Builder
{
    public class WxpayTradePayContentBuilder
    {
        /// <summary>
        /// 商户订单号，商户网站订单系统中唯一订单号，必填
        /// </summary>
        public string out_trade_no{ set; get; }

        public string auth_code { set; get; }

        /// <summary>
        /// 订单标题
        /// </summary>
        public string body { set; get; }


        /// <summary>
        /// 单位分，商品总金额，必填
        /// </summary>
        public int total_fee { set; get; }

        /// <summary>
        /// 设备号
        /// </summary>
        public string device_info { set; get; }
    }
}
