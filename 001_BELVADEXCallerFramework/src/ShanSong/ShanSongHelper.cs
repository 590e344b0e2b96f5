/*
 * Builds order requests for a delivery service's open API and maps its JSON replies onto the model
 * classes. calc and save fill the same CalcRequestModel with fixed merchant fields and POST it as
 * JSON, while cancel and info put the same credentials into a GET query string. GenerateSignature
 * signs each request from the partner number, order number, merchant mobile and key, and
 * VerifySign recomputes that value to check callbacks. HttpPost and HttpGet log the request and
 * the reply and turn any failure into default(T). Each public method replaces that null with an ER
 * response carrying errCode 9000.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using BELVADEX.Caller.Framework.Json;
using BELVADEX.Caller.Framework.Log;
using BELVADEX.Caller.Framework.ShanSong.Models;

namespace BELVADEX.Caller.Framework.ShanSong
{
    /// <summary>
    /// 闪送对外接口助手类
    /// <code>
    /// 测试地址
    /// http://shunda-test.ishansong.com
    /// 生产地址
    /// http://open.ishansong.com
    /// </code>
    /// </summary>
    public class ShanSongHelper
    {
        /// <summary>
        /// These fixed credentials are shared by every call. key takes part only in the MD5
        /// signature and is never sent itself, while token travels in the merchant block of the
        /// calc and save bodies.
        /// </summary>
        private static string key = "YOUR_SHANSONG_KEY";
        private static string token = "YOUR_SHANSONG_TOKEN";
        private static string partnerNo = "YOUR_PARTNER_NO";
        private static string merchantMobile = "13800000000";
        private static string merchantId = "YOUR_MERCHANT_ID";
        /// <summary>
        /// The host is read once, when the class is first used, and the built-in default is used
        /// when the ShanSongHost app setting is missing. Changing the setting later has no effect
        /// until the process restarts.
        /// </summary>
        private static string HOST = System.Configuration.ConfigurationManager.AppSettings["ShanSongHost"] ?? "http://open.ishansong.com";
        /// <summary>
        /// The version goes into every endpoint path, giving for example HOST +
        /// "/openapi/order/v3/calc".
        /// </summary>
        private static string API_VERSION = "3";

        /// <summary>
        /// 生成签名验证
        /// </summary>
        /// <param name="orderId">业务方订单号</param>
        /// <returns></returns>
        private static string GenerateSignature(string orderId)
        {
            // The four values are concatenated with no separators, in this order, and then hashed.
            // For example, partner "P", order "42", mobile "M" and key "K" hash the string
            // "P42MK". Changing the order or any input changes every signature, and also what
            // VerifySign accepts.
            return Md5Utils.MD5(partnerNo + orderId + merchantMobile + key);
        }
        /// <summary>
        /// Post方式调用接口
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        private static T HttpPost<T>(string url, string jsonData)
        {
            // Any failure is logged and returned as default(T), which is null for the response
            // classes, so callers never see an exception. This covers network errors, a
            // non-success status (GetResponse throws WebException) and invalid JSON.
            try
            {
                MonitorLog.Write(string.Format("[Request][Url]{0};", url));
                // The body is encoded as UTF-8, and ContentLength comes from the byte count rather
                // than the string length, so multibyte text such as Chinese addresses is counted
                // correctly.
                byte[] byteData = Encoding.UTF8.GetBytes(jsonData);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentLength = byteData.Length;
                req.ContentType = "application/json";
                // The request stream must be written and closed before GetResponse, which is what
                // sends the body.
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(byteData, 0, byteData.Length);
                }
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    {
                        string result = reader.ReadToEnd();
                        // The raw reply is logged before it is parsed, so a reply that fails to
                        // deserialize still appears in the monitor log.
                        MonitorLog.Write(string.Format("[Response][Url]{0}; [Return]{1};", url, result));
                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Write("HTTP POST", ex);
                return default(T);
            }
        }
        /// <summary>
        /// Get方式调用接口
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static T HttpGet<T>(string url)
        {
            try
            {
                // This follows the same flow as HttpPost but sends no body. The parameters are
                // already in the query string, so the logged URL includes them.
                MonitorLog.Write(string.Format("[Request][Url]{0};", url));
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.ContentType = "application/json";
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    {
                        string result = reader.ReadToEnd();
                        MonitorLog.Write(string.Format("[Response][Url]{0}; [Return]{1};", url, result));
                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Write("HTTP GET", ex);
                return default(T);
            }
        }
        /// <summary>
        /// 验证回调签名
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="sign"></param>
        /// <returns></returns>
        public static bool VerifySign(string orderId, string sign)
        {
            // A null or empty signature fails at once. Otherwise the expected value is rebuilt
            // from orderId and compared case-insensitively after trimming, so a lowercase hex
            // signature also matches.
            if (string.IsNullOrEmpty(sign))
                return false;
            string expected = GenerateSignature(orderId);
            return string.Equals(expected, sign.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 预算接口
        /// </summary>
        /// <remarks>
        /// 文档: http://open.ishansong.com/docs/index?id=api/calc.md&name=预算接口
        /// 1. 新增预算接口,降低待抢单概率
        /// </remarks>
        /// <param name="orderId">业务方订单号</param>
        /// <param name="goods">需求描述</param>
        /// <param name="weight">物品重量(单位kg)</param>
        /// <param name="appointTime">预约时间</param>
        /// <param name="remark">备注</param>
        /// <param name="receiver">收件人</param>
        /// <param name="sender">发件人</param>
        /// <returns></returns>
        public static CalcResponseModel calc(string orderId, string goods, int weight, string appointTime, string remark, ReceiverAddressRequestModel receiver, SendAddressRequestModel sender)
        {
            // The body is built fresh on each call. The constructors supply the empty receiverList
            // and sender, and the merchant block is then replaced with the fixed id, mobile, name
            // and token.
            CalcRequestModel model = new CalcRequestModel();
            model.partnerNo = partnerNo;
            model.signature = GenerateSignature(orderId);
            model.order.merchant = new MerchantRequestModel
            {
                id = merchantId,
                mobile = merchantMobile,
                name = "示例商户",
                token = token
            };
            // No extra fee is offered, because addition is always zero.
            model.order.addition = 0;
            model.order.appointTime = appointTime;
            model.order.goods = goods;
            model.order.weight = weight;
            model.order.remark = remark;
            model.order.orderNo = orderId;
            // Exactly one receiver goes into the list, and it is added as passed.
            model.order.receiverList.Add(receiver);
            model.order.sender = sender;
            string jsonData = JsonUtility.Instance.ToJsonString(model);
            // With version 3 this yields HOST followed by /openapi/order/v3/calc.
            string url = string.Format("{0}/openapi/order/v" + API_VERSION + "/calc", HOST);
            CalcResponseModel result = HttpPost<CalcResponseModel>(url, jsonData);
            // A null here means HttpPost failed or the reply parsed to null. It becomes a local ER
            // response with errCode 9000, so callers can test status alone.
            if (result == null)
            {
                return new CalcResponseModel
                {
                    errCode = 9000,
                    errMsg = "系统异常！",
                    status = "ER"
                };
            }
            return result;
        }

        /// <summary>
        /// 下单接口
        /// </summary>
        /// <remarks>
        /// 文档: http://open.ishansong.com/docs/index?id=api/save.md&name=下单接口
        /// 1 新增下单接口（与老的下单接口并存，老的下单接口即将废弃）新增下单接口，返回参数除了设置（S）成功/（ER）失败状态外，还返回失败的错误代码和错误信息（提供给状态码是ER时使用）
        /// 2 添加字段（appointTime）预约时间，字段不填时默认值是立即下单。
        /// 3 订单模型改变，增加调用方订单字段（orderNo），不传时取isOrderId传入的值（新老下单接口注意区分）
        /// </remarks>
        /// <param name="orderId">业务方订单号</param>
        /// <param name="goods">需求描述</param>
        /// <param name="weight">物品重量(单位kg)</param>
        /// <param name="appointTime">预约时间</param>
        /// <param name="remark">备注</param>
        /// <param name="receiver">收件人</param>
        /// <param name="sender">发件人</param>
        /// <returns></returns>
        public static SaveResponseModel save(string orderId, string goods, int weight, string appointTime, string remark, ReceiverAddressRequestModel receiver, SendAddressRequestModel sender)
        {
            // The body is identical to calc's and is even built with CalcRequestModel. Only the
            // endpoint and the response type differ, so a change to one usually belongs in both.
            CalcRequestModel model = new CalcRequestModel();
            model.partnerNo = partnerNo;
            model.signature = GenerateSignature(orderId);
            model.order.merchant = new MerchantRequestModel
            {
                id = merchantId,
                mobile = merchantMobile,
                name = "示例商户",
                token = token
            };
            model.order.addition = 0;
            model.order.appointTime = appointTime;
            model.order.goods = goods;
            model.order.weight = weight;
            model.order.remark = remark;
            model.order.orderNo = orderId;
            model.order.receiverList.Add(receiver);
            model.order.sender = sender;
            string jsonData = JsonUtility.Instance.ToJsonString(model);
            string url = string.Format("{0}/openapi/order/v" + API_VERSION + "/save", HOST);
            // On this endpoint data is a plain string.
            SaveResponseModel result = HttpPost<SaveResponseModel>(url, jsonData);
            if (result == null)
            {
                return new SaveResponseModel
                {
                    errCode = 9000,
                    errMsg = "系统异常！",
                    status = "ER"
                };
            }
            return result;
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <remarks>
        /// 文档: http://open.ishansong.com/docs/index?id=api/cancel.md&name=取消订单
        /// </remarks>
        /// <param name="orderId">业务方订单号</param>
        /// <param name="iisOrderNo">内部订单流水号</param>
        /// <returns></returns>
        public static CancelResponseModel cancel(string orderId, string iisOrderNo)
        {
            // The values are concatenated without URL encoding, so orderId and iisOrderNo are
            // expected to hold only characters that are safe in a query string.
            string url = string.Format("{0}/openapi/order/v" + API_VERSION + "/cancel", HOST);
            string signature = GenerateSignature(orderId);
            // The query keys are lowercase and use issorderno, the same spelling as the fields of
            // the callback input model.
            string url2 = "partnerno=" + partnerNo + "&orderno=" + orderId
                + "&mobile=" + merchantMobile + "&signature=" + signature + "&issorderno=" + iisOrderNo;
            url = url + "?" + url2;
            // The reply's data reports whether a cancellation fee applies (isCharge 1) and how
            // much it is.
            CancelResponseModel result = HttpGet<CancelResponseModel>(url);
            if (result == null)
            {
                return new CancelResponseModel
                {
                    errCode = 9000,
                    errMsg = "系统异常！",
                    status = "ER"
                };
            }
            return result;
        }
        /// <summary>
        /// 获取取件码
        /// </summary>
        /// <remarks>
        /// 文档: http://open.ishansong.com/docs/index?id=api/info.md&name=获取取件码
        /// 1.接口更新，更改返回值字段参数（warnInfo：异常单反馈描述、orderStatusTxt：状态提示信息
        /// ,courierName：送单员姓名）
        /// </remarks>
        /// <param name="orderId">业务方订单号</param>
        /// <param name="iisOrderNo">内部订单流水号</param>
        /// <returns></returns>
        public static InfoResponseModel info(string orderId, string iisOrderNo)
        {
            // The query is built exactly like cancel's; only the path and the response type
            // differ.
            string url = string.Format("{0}/openapi/order/v" + API_VERSION + "/info", HOST);
            string signature = GenerateSignature(orderId);
            string url2 = "partnerno=" + partnerNo + "&orderno=" + orderId
                + "&mobile=" + merchantMobile + "&signature=" + signature + "&issorderno=" + iisOrderNo;
            url = url + "?" + url2;
            // data carries the status text and code, the courier's name and phone, and the pickup
            // password.
            InfoResponseModel result = HttpGet<InfoResponseModel>(url);
            if (result == null)
            {
                return new InfoResponseModel
                {
                    errCode = 9000,
                    errMsg = "系统异常！",
                    status = "ER"
                };
            }
            return result;
        }
    }
}
