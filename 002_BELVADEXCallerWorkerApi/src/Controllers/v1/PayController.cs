/*
 * Produces payment parameters for Alipay and WeChat Pay. Each action passes the JSON body and a
 * fresh Meta to a shared service, wraps the service's signed output in a small response object,
 * and returns it with the Meta in a BaseResponse.
 */
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    public class PayController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Both payment services are static and shared across all requests.
        /// </summary>
        private static readonly AlipayService alipayService = new AlipayService();

        private static readonly WxpayService wxpayService = new WxpayService();

        /// <summary>
        /// 获取支付宝签名
        /// </summary>
        /// <param name="obj">参数对象</param>
        /// <returns>支付宝签名</returns>       
        [HttpPost]
        public BaseResponse<AlipaySignResponse> GetAlipaySign(JObject obj)
        {
            dynamic data = obj;
            var meta = new Meta();
            // The service returns the signature as a plain string, which is copied into
            // AlipaySignResponse whatever Meta reports.
            string alipaySign = alipayService.GetAlipaySign(data, ref meta);
            var result = new AlipaySignResponse
            {
                AlipaySign = alipaySign,
            };

            var rtResult = new BaseResponse<AlipaySignResponse>();
            rtResult.Meta = meta;
            rtResult.Body = result;

            return rtResult;
        }

        /// <summary>
        /// 获取微信支付参数（加签）
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<WxpaySignResponse> GetWxpaySign(JObject obj)
        {
            dynamic data = obj;
            var meta = new Meta();
            // Unlike the Alipay path, this returns a whole WxpayParam object, which becomes the
            // WxpaySign property.
            WxpayParam wxpaySign = wxpayService.GetWxpayParam(data, ref meta);
            var result = new WxpaySignResponse
            {
                WxpaySign = wxpaySign
            };
            var rtResult = new BaseResponse<WxpaySignResponse>();
            rtResult.Meta = meta;
            rtResult.Body = result;
            return rtResult;
        }
    }
}
