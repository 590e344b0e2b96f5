/*
 * Wraps a remote delivery API as static methods that quote a price, place, cancel and look up an
 * order, and apply for, confirm and cancel a user binding. Each public method fills a request
 * model with its fields plus a Unix-seconds timestamp and hands it to HttpPost, which signs it
 * with GenerateSign, posts it as a form and deserializes the JSON reply. The reply is checked with
 * VerifySign, which recomputes the same signature over the response object, and its return_code
 * then decides between data and an error. The order methods return models whose Code is "0000" on
 * success, "9999" for local failures, or the remote code otherwise. When UUContext.IsDebug is set,
 * the order methods return canned data and make no network call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using BELVADEX.Caller.Framework.Log;
using BELVADEX.Caller.Framework.Random;
using BELVADEX.Caller.Framework.UU.Models.Internal;
using BELVADEX.Caller.Framework.UU.Models.Output;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.Framework.UU
{
    /// <summary>
    /// UU跑腿助手类
    /// </summary>
    public class UUHepler
    {
        #region 1.价格查询

        /// <summary>
        /// 价格查询
        /// </summary>
        /// <param name="orderId">要发单的平台订单号</param>
        /// <param name="fromAddress">发货人地址</param>
        /// <param name="fromNote">发货人门牌号</param>
        /// <param name="fromLat">发货人所在地址经度_高德(寄件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)</param>
        /// <param name="fromLng">发货人所在地址纬度_高德(寄件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)</param>
        /// <param name="toAddress">收货人地址</param>
        /// <param name="toNote">收货人门牌号</param>
        /// <param name="toLat">收货人所在地址经度_高德(寄件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)</param>
        /// <param name="toLng">收货人所在地址纬度_高德(寄件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)</param>
        /// <param name="cityName">城市标识</param>
        /// <param name="subscribeType">是否预发单, 0.即时订单 1.预发单(预发单发单需传入第二步验证获取的tocken, 预发单默认提前10分钟发单)</param>
        /// <param name="subscribeTime">预发单时间(下单时间, 要求时间格式yyyy-mm-dd hh:ii:ss)</param>
        /// <param name="sendType">配送方式 1.车送 2.步行送</param>
        /// <returns></returns>
        public static OrderPriceOutputModel OrderPrice(string orderId,
            string fromAddress,
            string fromNote,
            string fromLat,
            string fromLng,
            string toAddress,
            string toNote,
            string toLat,
            string toLng,
            string cityName,
            string subscribeType,
            DateTime? subscribeTime,
            string sendType)
        {
            // Optional fields left unset stay null, and GenerateSign and GetParasData both skip
            // null or empty values, so such fields are neither signed nor sent.
            OrderPriceRequestModel model = new OrderPriceRequestModel();
            //要发单的平台订单号
            model.origin_id = orderId;
            //发货人地址
            model.from_address = fromAddress;
            //发货人门牌号
            if (!string.IsNullOrEmpty(fromNote))
                model.from_usernote = fromNote;
            //发货人所在地址经度_高德(寄件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog) 为空时传0
            model.from_lat = string.IsNullOrEmpty(fromLat) ? "0" : fromLat;
            //发货人所在地址纬度_高德(寄件人经度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog) 为空时传0
            model.from_lng = string.IsNullOrEmpty(fromLng) ? "0" : fromLng;
            //收货人地址
            model.to_address = toAddress;
            //收货人门牌号
            if (!string.IsNullOrEmpty(toNote))
                model.to_usernote = toNote;
            //目的地地址经度_高德(收件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog) 为空时传0
            model.to_lat = string.IsNullOrEmpty(toLat) ? "0" : toLat;
            //目的地地址纬度_高德(收件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog) 为空时传0
            model.to_lng = string.IsNullOrEmpty(toLng) ? "0" : toLng;
            //城市标识
            model.city_name = cityName;
            //是否预发单, 0.即时订单 1.预发单(预发单发单需传入第二步验证获取的tocken, 预发单默认提前10分钟发单)
            model.subscribe_type = subscribeType;
            //预发单时间(下单时间, 要求时间格式yyyy-mm-dd hh:ii:ss)
            if (subscribeTime == null)
                model.subscribe_time = string.Empty;
            else
                model.subscribe_time = subscribeTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
            //配送方式 1.	车送 2.	步行送
            model.send_type = sendType;
            //时间戳(秒)
            model.timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
            // The debug check comes after the model is built but before HttpPost, so nothing is
            // signed, posted or logged in debug mode.
            if (UUContext.IsDebug)
            {
                // Concatenates the number 20 with whatever MyRandom.RandNum(1) returns, and reuses
                // that one string for price, balance, freight and expiry.
                string testPrice = string.Concat(20, MyRandom.RandNum(1));
                // The canned reply has the same shape as a real success, with Code "0000" and the
                // caller's own orderId echoed back.
                return new OrderPriceOutputModel()
                {
                    Code = "0000",
                    OrderId = orderId,
                    Token = "qwertyuiop123456789",
                    Price = testPrice,
                    PriceOff = "5",
                    Balance = testPrice,
                    FreightMoney = testPrice,
                    Distance = "1",
                    ExpiresTime = testPrice
                };
            }

            // HttpPost catches every exception and returns null instead, so a network failure, an
            // error HTTP status or unparsable JSON all arrive here as null.
            OrderPriceResponseModel result = HttpPost<OrderPriceRequestModel, OrderPriceResponseModel>(UUContext.GetOrderPriceUrl, model);
            // A null result becomes the local failure code "9999" with a bracketed message, the
            // same format used for remote errors.
            if (result == null)
                return new OrderPriceOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]获取数据失败"
                };

            //验签
            bool flag = VerifySign(result, result.sign);
            // VerifySign recomputes the signature over the deserialized reply and compares it with
            // the returned sign ignoring case; a missing sign also fails here.
            if (!flag)
                return new OrderPriceOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]解绑验签失败"
                };
            // return_code is lower-cased before the comparison, so "OK", "Ok" and "ok" all count
            // as success; any other code is passed through as Code with "[code]message" text.
            if (result.return_code.ToLower() != "ok")
                return new OrderPriceOutputModel()
                {
                    Code = result.return_code,
                    Msg = string.Format("[{0}]{1}", result.return_code, result.return_msg)
                };
            else
                return new OrderPriceOutputModel()
                {
                    Code = "0000",
                    OrderId = result.origin_id,
                    Token = result.price_token,
                    Price = result.total_money,
                    PriceOff = result.total_priceoff,
                    Balance = result.need_paymoney,
                    FreightMoney = result.freight_money,
                    Distance = result.distance,
                    ExpiresTime = result.expires_in
                };
        }
        #endregion

        #region 2. 发布订单

        /// <summary>
        /// 发布订单
        /// </summary>
        /// <param name="orderNo">要发单的平台订单号</param>
        /// <param name="token">价格Token</param>
        /// <param name="price">订单价格(单位: 元)*此参数已废弃</param>
        /// <param name="balance">需支付金额(单位: 元)</param>
        /// <param name="receiver">收件人姓名</param>
        /// <param name="receiverPhone">收件人电话</param>
        /// <param name="note">备注</param>
        /// <param name="pubUserMobile">专属跑男手机号(无需分配传空)</param>
        /// <returns></returns>
        public static OrderRaiseOutputModel OrderRaise(string orderNo,
            string token,
            string price,
            string balance,
            string receiver,
            string receiverPhone,
            string note,
            string pubUserMobile)
        {
            // Besides the caller's values, the callback URL comes from UUContext and three fields
            // are fixed: push_type "0", special_type "0" and callme_withtake "1".
            OrderRequestModel model = new OrderRequestModel();
            //价格Token
            model.price_token = token;
            //订单价格(单位: 元)*此参数已废弃
            model.order_price = price;
            //需支付金额(单位: 元)
            model.balance_paymoney = balance;
            //收件人姓名
            model.receiver = receiver;
            //收件人电话
            model.receiver_phone = receiverPhone;
            //备注
            model.note = note;
            //回调接口地址
            model.callback_url = UUContext.CallbackUrl;
            //消息推送类型: 0.	（默认）UU优先公众号优先 1.	公众号优先 2.	短信优先 3.	优先
            model.push_type = "0";
            //特殊类型: 0是普通订单, 1是通知商品到门的大订单
            model.special_type = "0";
            //收方是否参与取件: 1是必须参与,（0.	收方可单方面确定,1.	传方必须验证参与）*必须参与模式开通才有效
            model.callme_withtake = "1";
            //专属跑男手机号, 无需分配时, 传空
            model.pubusermobile = pubUserMobile;
            //时间戳(秒)
            model.timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
            // In debug mode a fixed order code is returned with the caller's order number, and
            // nothing is posted.
            if (UUContext.IsDebug)
            {
                return new OrderRaiseOutputModel()
                {
                    Code = "0000",
                    OrderCode = "123456789987654321",
                    OrderId = orderNo
                };
            }

            // The price token from OrderPrice travels in this request, so a quote has to be
            // obtained before an order can be placed.
            OrderResponseModel result = HttpPost<OrderRequestModel, OrderResponseModel>(UUContext.AddOrderUrl, model);
            // Null means HttpPost caught an exception while posting or parsing, and it maps to
            // Code "9999".
            if (result == null)
                return new OrderRaiseOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]获取数据失败"
                };

            //验签
            bool flag = VerifySign(result, result.sign);
            // A signature mismatch is reported as local failure "9999" even though the remote
            // service did answer.
            if (!flag)
                return new OrderRaiseOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]解绑验签失败"
                };
            // Unlike OrderPrice, the error branch still copies ordercode and origin_id, so callers
            // can see which order a remote refusal refers to.
            if (result.return_code.ToLower() != "ok")
                return new OrderRaiseOutputModel()
                {
                    Code = result.return_code,
                    Msg = string.Format("[{0}]{1}", result.return_code, result.return_msg),
                    OrderCode = result.ordercode,
                    OrderId = result.origin_id
                };
            else
                return new OrderRaiseOutputModel()
                {
                    Code = "0000",
                    OrderCode = result.ordercode,
                    OrderId = result.origin_id
                };
        }
        #endregion

        #region 3.取消订单

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="orderCode">UU跑腿订单编号</param>
        /// <param name="reason">订单取消的原因</param>
        /// <returns></returns>
        public static OrderCancelOutputModel OrderCancel(string orderCode, string reason)
        {
            // Cancelling is keyed by the remote order code returned from OrderRaise, not by the
            // platform order number.
            OrderCancelRequestModel model = new OrderCancelRequestModel();
            //UU跑腿订单编号
            model.order_code = orderCode;
            //订单取消的原因
            model.reason = reason;
            //时间戳(秒)
            model.timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
            // The debug reply echoes the given order code with Code "0000" and never contacts the
            // service.
            if (UUContext.IsDebug)
            {
                return new OrderCancelOutputModel()
                {
                    Code = "0000",
                    OrderCode = orderCode
                };
            }

            // Follows the same post, null check, signature check and return_code sequence as the
            // other order methods.
            OrderCancelResponseModel result = HttpPost<OrderCancelRequestModel, OrderCancelResponseModel>(UUContext.CancelOrderUrl, model);
            if (result == null)
                return new OrderCancelOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]获取数据失败"
                };
            //验签
            bool flag = VerifySign(result, result.sign);
            if (!flag)
                return new OrderCancelOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]解绑验签失败"
                };
            // Both branches copy order_code and origin_id from the reply, so the remote
            // identifiers are kept whether or not the cancel succeeded.
            if (result.return_code.ToLower() != "ok")
                return new OrderCancelOutputModel()
                {
                    Code = result.return_code,
                    Msg = string.Format("[{0}]{1}", result.return_code, result.return_msg),
                    OrderCode = result.order_code,
                    OrderId = result.origin_id
                };
            else
                return new OrderCancelOutputModel()
                {
                    Code = "0000",
                    OrderCode = result.order_code,
                    OrderId = result.origin_id
                };
        }
        #endregion

        #region 4.查询订单详情

        /// <summary>
        /// 查询订单详情
        /// </summary>
        /// <param name="orderCode">UU跑腿订单号</param>
        /// <returns></returns>
        public static OrderDetailOutputModel OrderDetail(string orderCode)
        {
            // Only the order code and timestamp are set here; every field of the detail reply
            // comes back from the service.
            OrderDetailRequestModel model = new OrderDetailRequestModel();
            //UU跑腿订单号
            model.order_code = orderCode;
            //时间戳(秒)
            model.timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();
            // The debug reply is fully populated with fixed sample addresses, coordinates and
            // people, and its state "10" goes through GetStateMsg like a real reply.
            if (UUContext.IsDebug)
            {
                // StateMsg is derived by GetStateMsg from State rather than returned by the
                // service, both here and in the success branch below.
                return new OrderDetailOutputModel()
                {
                    Code = "0000",
                    OrderCode = orderCode,
                    FromAddress = "示例市示例区测试路1号",
                    FromLat = "30.280859",
                    FromLng = "120.161208",
                    ToAddress = "示例市示例区样板街2号",
                    ToLat = "30.253964",
                    ToLng = "120.222292",
                    Distance = "1",
                    Price = "20",
                    PriceOff = "5",
                    Receiver = "哈哈哈",
                    ReceiverPhone = "18900000001",
                    State = "10",
                    StateMsg = GetStateMsg("10"),
                    AddTime = "2017-07-01 18:00:00",
                    FinishTime = "2017-07-02 18:00:00",
                    DriverName = "哈哈哈",
                    DriverNum = "123456",
                    DriverMobile = "18900000000",
                    DriverLastLocation = ""
                };
            }

            // On success the reply's snake_case fields are mapped one to one onto the output
            // model, with StateMsg added as the only derived field.
            OrderDetailResponseModel result = HttpPost<OrderDetailRequestModel, OrderDetailResponseModel>(UUContext.GetOrderDetailUrl, model);
            if (result == null)
                return new OrderDetailOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]获取数据失败"
                };
            //验签
            bool flag = VerifySign(result, result.sign);
            if (!flag)
                return new OrderDetailOutputModel()
                {
                    Code = "9999",
                    Msg = "[9999]解绑验签失败"
                };
            // A remote error keeps only the two order identifiers, and all address, price and
            // driver fields stay unset.
            if (result.return_code.ToLower() != "ok")
                return new OrderDetailOutputModel()
                {
                    Code = result.return_code,
                    Msg = string.Format("[{0}]{1}", result.return_code, result.return_msg),
                    OrderCode = result.order_code,
                    OrderId = result.origin_id
                };
            else
                return new OrderDetailOutputModel()
                {
                    Code = "0000",
                    OrderCode = result.order_code,
                    OrderId = result.origin_id,
                    FromAddress = result.from_address,
                    FromLat = result.from_lat,
                    FromLng = result.from_lng,
                    ToAddress = result.to_address,
                    ToLat = result.to_lat,
                    ToLng = result.to_lng,
                    Distance = result.distance,
                    Price = result.order_price,
                    PriceOff = result.price_off,
                    Receiver = result.receiver,
                    ReceiverPhone = result.receiver_phone,
                    State = result.state,
                    StateMsg = GetStateMsg(result.state),
                    AddTime = result.add_time,
                    FinishTime = result.finish_time,
                    DriverName = result.driver_name,
                    DriverNum = result.driver_jobnum,
                    DriverMobile = result.driver_mobile,
                    DriverLastLocation = result.driver_lastloc
                };
        }
        /// <summary>
        /// Maps the service's numeric order state string to a fixed Chinese label, for example "5"
        /// gives the picked-up label and "-1" the cancelled label.
        /// </summary>
        private static string GetStateMsg(string state)
        {
            // The cases are exact string matches, so " 5" or "05" fall to the default; a null
            // state also reaches the default label.
            switch (state)
            {
                case "1":
                    return "下单成功";
                case "3":
                    return "跑男抢单";
                case "4":
                    return "已到达";
                case "5":
                    return "已取件";
                case "6":
                    return "到达目的地";
                case "10":
                    return "取件人已收货";
                case "-1":
                    return "订单已取消";
                default:
                    // Any state not listed, including 2 and 7 to 9, yields the unknown-state label
                    // rather than an error.
                    return "状态未知";
            }
        }
        #endregion

        #region 5.绑定

        #region 5.1.绑定申请
        /// <summary>
        /// 绑定申请
        /// </summary>
        /// <param name="mobile">用户手机号码</param>
        /// <returns></returns>
        public static string BindApply(string mobile)
        {
            // The binding methods have no debug branch and always post to the service, even when
            // UUContext.IsDebug is set.
            BindApplyRequestModel model = new BindApplyRequestModel();
            //用户手机号码
            model.user_mobile = mobile;
            //时间戳(秒)
            model.timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();

            // BindApply returns plain strings rather than a model: a fixed text for a null reply
            // or a bad signature, otherwise the bracketed code and message.
            BindApplyResponseModel result = HttpPost<BindApplyRequestModel, BindApplyResponseModel>(UUContext.BindUserApplyUrl, model);
            if (result == null)
                return "获取数据失败";
            //验签
            bool flag = VerifySign(result, result.sign);
            if (!flag)
                return "解绑验签失败";
            // Both branches build the same "[code]message" text, so callers must inspect the
            // bracketed code to tell success from failure.
            if (result.return_code.ToLower() != "ok")
                return string.Format("[{0}]{1}", result.return_code, result.return_msg);
            else
                return string.Format("[{0}]{1}", result.return_code, result.return_msg);
        }

        #endregion

        #region 5.2.绑定提交
        /// <summary>
        /// 绑定提交
        /// </summary>
        /// <param name="mobile">用户手机号码</param>
        /// <param name="vCode">验证码, 绑定申请后, 手机号会收到验证码</param>
        /// <returns></returns>
        public static string BindSubmit(string mobile, string vCode)
        {
            // The validation code is the one sent to the mobile number after BindApply, so this
            // call is meant to follow BindApply.
            BindSubmitRequestModel model = new BindSubmitRequestModel();
            //用户手机号码
            model.user_mobile = mobile;
            //验证码, 绑定申请后, 手机号会收到验证码
            model.validate_code = vCode;
            //时间戳(秒)
            model.timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();

            // On success the reply's openid is returned as the result of the binding.
            BindSubmitResponseModel result = HttpPost<BindSubmitRequestModel, BindSubmitResponseModel>(UUContext.BindUserSubmitUrl, model);
            // Null or an unverified signature both give an empty string, which keeps them distinct
            // from an openid and from the bracketed remote error text.
            if (result == null)
                return string.Empty;
            //验签
            bool flag = VerifySign(result, result.sign);
            if (!flag)
                return string.Empty;
            // A remote error returns "[code]message", while success returns the bare openid, so a
            // leading '[' marks the error case.
            if (result.return_code.ToLower() != "ok")
                return string.Format("[{0}]{1}", result.return_code, result.return_msg);
            else
                return result.openid;
        }

        #endregion

        #region 5.3.解绑
        /// <summary>
        /// 解绑
        /// </summary>
        /// <returns></returns>
        public static string BindCancel()
        {
            // The cancel request carries no user field; only the timestamp and whatever the model
            // itself supplies are signed and sent.
            BindCancelRequestModel model = new BindCancelRequestModel();
            //时间戳(秒)
            model.timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString();

            // A null reply or a bad signature returns a fixed text, and the outcome of return_code
            // is handled below.
            BindCancelResponseModel result = HttpPost<BindCancelRequestModel, BindCancelResponseModel>(UUContext.CancelBindUrl, model);
            if (result == null)
                return "获取数据失败";
            //验签
            bool flag = VerifySign(result, result.sign);
            if (!flag)
                return "解绑验签失败";
            // Here a non-ok code yields an empty string and an ok code yields the bracketed
            // "[code]message" text.
            if (result.return_code.ToLower() != "ok")
                return string.Empty;
            else
                return string.Format("[{0}]{1}", result.return_code, result.return_msg);
        }

        #endregion

        #endregion

        #region Private Method

        #region 生成签名
        /// <summary>
        /// 签名后以表单方式POST数据并反序列化返回结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T1"></typeparam>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static T1 HttpPost<T, T1>(string url, T data)
        {
            // Everything from signing to deserializing is inside the try, so any exception is
            // logged and turned into default(T1), which is null for the reference-type replies
            // used here.
            try
            {
                // The signature is computed before sign is set; GenerateSign skips any key equal
                // to "sign" ignoring case in any event.
                string paras = GenerateSign<T>(data);
                // Writes the signature into the model's property named exactly "sign" through
                // reflection; SetTValue leaves the model unchanged if no such property exists.
                data = SetTValue<T>(data, "sign", paras);
                // The variable is reused: it held the signature and now holds the form body, which
                // includes the newly set sign.
                paras = GetParasData<T>(data);
                // Request and response bodies, including the sign value, are written to the
                // monitor log for every call.
                MonitorLog.Write(string.Format("[Request][Url]{0}; [Paras]{1};", url, paras));
                // ContentLength must be the byte count of the UTF-8 body, not its character count;
                // after escaping, the body is plain ASCII, so the two match anyway.
                byte[] datas = Encoding.UTF8.GetBytes(paras);
                // HttpWebRequest.GetResponse throws a WebException for error HTTP statuses, so
                // those replies end up in the catch block below.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentLength = datas.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                // The request stream has to be written and closed before GetResponse is called,
                // and the using block does the closing.
                using (var reqStream = request.GetRequestStream())
                {
                    reqStream.Write(datas, 0, datas.Length);
                }
                // Disposing the response also releases its connection, which matters because every
                // call opens a new request.
                using (var respone = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(respone.GetResponseStream(), Encoding.UTF8))
                    {
                        string resultStr = sr.ReadToEnd();
                        MonitorLog.Write(string.Format("[Response][Url]{0}; [Return]{1};", url, resultStr));
                        // Newtonsoft.Json maps the JSON keys onto the response model's snake_case
                        // properties by name; unknown keys are ignored and missing ones stay null.
                        return JsonConvert.DeserializeObject<T1>(resultStr);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, never rethrown, so callers see only the null result.
                ErrorLog.Write("HTTP POST", ex);
                return default(T1);
            }
        }
        /// <summary>
        /// 生成签名
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        private static string GenerateSign<T>(T model)
        {
            //将对象数据添加到字典中
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Every public property is read through reflection, including read-only ones such as
            // getters that supply fixed or generated values, so they are signed too.
            foreach (PropertyInfo item in model.GetType().GetProperties())
            {
                // Values are turned into strings with ToString(), so the signature covers the same
                // text that GetParasData sends before escaping.
                object data = item.GetValue(model, null);
                //如果字段或字段值为空, 则忽略此字段
                if (data == null || string.IsNullOrEmpty(data.ToString()))
                    continue;
                // Keys are the exact property names, so the signed parameter names match the form
                // field names in the request body.
                dic.Add(item.Name, data.ToString());
            }

            //对字典排序, 按字典序对参数名称排序
            var ordered = dic.OrderBy(c => c.Key);

            //对参数添加待签名字符串
            StringBuilder sb = new StringBuilder();
            // Sorting uses the default string comparer on the names; for example from_lat sorts
            // before from_lng and before timestamp.
            foreach (var item in ordered)
            {
                //如果参数名是sign或参数值为空, 则忽略此参数
                if (item.Key.ToUpper() == "SIGN" || string.IsNullOrEmpty(item.Value))
                    continue;
                sb.AppendFormat("{0}={1}&", item.Key, item.Value);
            }
            // Example: with fields a="1" and b="x" and secret s, the string becomes
            // "a=1&b=x&key=s", and it is then uppercased whole to "A=1&B=X&KEY=S" before hashing.
            sb.Append("key=" + UUContext.AppSecret);
            //生成加密后的签名
            return MD5(sb.ToString().ToUpper()).ToUpper();
        }
        /// <summary>
        /// MD5计算
        /// </summary>
        /// <param name="inputStr"></param>
        /// <returns></returns>
        public static string MD5(string inputStr)
        {
            // Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters;
            // GenerateSign uppercases it afterwards.
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The encoding must be UTF-8 to match the server side, because Chinese address text
            // hashes differently under other encodings.
            byte[] bs = md5.ComputeHash(System.Text.UTF8Encoding.UTF8.GetBytes(inputStr));
            StringBuilder sb = new StringBuilder();
            // Each byte becomes two hex digits: byte 10 formats as "a" and is padded to "0a", so
            // 16 bytes always give 32 characters.
            foreach (byte asc in bs) sb.Append(asc.ToString("x").PadLeft(2, '0'));
            return sb.ToString();
        }
        #endregion

        #region 核实数据签名            
        /// <summary>
        /// 核实数据签名
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <param name="sign"></param>
        /// <returns></returns>
        public static bool VerifySign<T>(T model, string sign)
        {
            // The reply is signed with the same rules as requests: sorted non-empty properties
            // except sign, the secret appended, uppercased and hashed; comparison ignores case.
            return !string.IsNullOrEmpty(sign) && sign.Equals(GenerateSign(model), StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region 根据对象值返回对象参数格式

        /// <summary>
        /// 根据对象取值返回对象参数格式
        /// 组成格式: [对象属性名称]=[属性值]&
        /// 若属性为空或为null不返回
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        private static string GetParasData<T>(T model)
        {
            // A null model yields an empty body rather than an exception.
            if (model == null)
                return string.Empty;
            var postDataStr = new List<string>();
            // Uses the same property walk and the same null or empty skip as GenerateSign, so the
            // fields sent are exactly the fields that were signed.
            foreach (PropertyInfo item in model.GetType().GetProperties())
            {
                object data = item.GetValue(model, null);
                //如果字段或字段值为空, 则忽略此字段
                if (data == null || string.IsNullOrEmpty(data.ToString()))
                    continue;
                // Only the values are escaped with Uri.EscapeDataString; the signature was
                // computed over the unescaped values, so the server must decode them before
                // checking it.
                postDataStr.Add(string.Format("{0}={1}", item.Name, Uri.EscapeDataString(data.ToString())));
            }
            // Property order here is the reflection order, not sorted, which makes no difference
            // to a form body.
            return string.Join("&", postDataStr);
        }

        /// <summary>
        /// Sets the first public property whose name matches exactly, case-sensitive, assigning the
        /// string value.
        /// </summary>
        private static T SetTValue<T>(T model, string name, string value)
        {
            if (model == null)
                return model;
            // Assigning a string to a property of another type would make SetValue throw, which
            // HttpPost then catches.
            foreach (PropertyInfo item in model.GetType().GetProperties())
            {
                // The loop stops at the first match, so at most one property is set.
                if (item.Name == name)
                {
                    item.SetValue(model, value, null);
                    break;
                }
            }
            // The same model is returned so HttpPost can assign the result back to its own
            // variable.
            return model;
        }
        #endregion

        #endregion
    }
}
