/*
 * Wraps the payment signing parameters as one WxpayParam with seven lower-case string properties:
 * app id, partner id, prepay id, package, nonce, timestamp and signature. Nothing here fills them.
 */
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 微信签名返回
    /// </summary>
    public class WxpaySignResponse
    {
        public WxpayParam WxpaySign { get; set; }
    }

    public class WxpayParam
    {
        public string appid { get; set; }
        public string partnerid { get; set; }
        public string prepayid { get; set; }
        public string package { get; set; }
        public string noncestr { get; set; }
        public string timestamp { get; set; }
        public string sign { get; set; }
    }
}
