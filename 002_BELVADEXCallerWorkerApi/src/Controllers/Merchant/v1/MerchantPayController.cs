/*
 * Creates a pending merchant top-up and returns what the client needs to pay it through Alipay or
 * WeChat Pay. Both actions follow the same path. They read the JSON body, check the session token
 * and the two amounts, and find the caller's merchant record. Then they write an unpaid Recharge
 * through RechargeDirectProcessor inside a unit-of-work transaction and build the payment
 * parameters. The transaction is committed only after those parameters are built, so the recharge
 * record is kept only when the client gets something it can pay with. Every outcome is reported
 * through the Meta of a BaseResponse rather than through HTTP status codes.
 */
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebApiCommon;
using System.Data.Entity;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.DI;
using Ninject;
using Ninject.Parameters;
using DomainModel.Repository;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using WebApiCommon;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using DomainModel.Service;
using DomainModel.Common;
using BELVADEX.Caller.Framework.Random;
using BELVADEX.Caller.WorkerApi.Common.Alipay;
using System.Text;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
using BELVADEX.Caller.WorkerApi.Common.Wxpay;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户充值请求下单
    /// </summary>
    public class MerchantPayController : ApiController
    {
        /// <summary>
        /// Built once for the controller type and shared by all requests and instances.
        /// </summary>
        private static readonly AlipayService alipayService = new AlipayService();

        /// <summary>
        /// 充值支付宝请求下单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async System.Threading.Tasks.Task<BaseResponse<AlipaySignResponse>> GetAlipaySign(JObject obj)
        {
            // Meta stays unset on this response until one of the returns below assigns it.
            BaseResponse<AlipaySignResponse> res = new BaseResponse<AlipaySignResponse>();

            // A missing or unparsable JSON body reaches the action as null and is rejected before
            // any field is read.
            if (obj == null)
            {
                res.Meta = new Meta() { ErrorCode = ErrorCode.参数不完整或不正确.GetHashCode().ToString(), ErrorMsg = ErrorCode.参数不完整或不正确.GetDescriptionFromEnumValue() };
                return res;
            }
            // Member access on a dynamic JObject yields the property's JToken, or null for an
            // absent property, so each ?.ToString below gives null rather than throwing for a
            // missing field.
            dynamic acceptform = obj;

            // Starts as the success code and is overwritten only on a failure branch, so reaching
            // the end untouched reports success.
            Meta meta = new Meta() { ErrorCode = ErrorCode.成功.GetHashCode().ToString(), ErrorMsg = ErrorCode.成功.GetDescriptionFromEnumValue() };
            try
            {
                string tokenStr = acceptform.Token?.ToString();
                string activity = acceptform.Activity?.ToString();
                string _needPay = acceptform.NeedPay?.ToString();
                string _totalMoney = acceptform.TotalMoney?.ToString();

                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.SessionTokenNotNull.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.SessionTokenNotNull.GetDescriptionFromEnumValue();
                    res.Meta = meta;
                    return res;
                }

                // VerifyToken gets meta by ref; when it returns null, meta is handed back exactly
                // as VerifyToken left it.
                var token = new Helper().VerifyToken(tokenStr, ref meta);

                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }
                // TryParse uses the server's current culture, so what counts as a decimal
                // separator depends on that setting.
                decimal needPay = 0, totalMoney = 0;

                if (string.IsNullOrEmpty(_needPay) || !decimal.TryParse(_needPay, out needPay))
                {
                    meta.ErrorCode = ErrorCode.参数不完整或不正确.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}必须为数字", "NeedPay");
                    res.Meta = meta;
                    return res;
                }

                if (string.IsNullOrEmpty(_totalMoney) || !decimal.TryParse(_totalMoney, out totalMoney))
                {
                    meta.ErrorCode = ErrorCode.参数不完整或不正确.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}必须为数字", "TotalMoney");
                    res.Meta = meta;
                    return res;
                }

                // Both amounts must parse to the same decimal value; "100" and "100.00" pass
                // because decimal equality ignores trailing zeros. Any other mismatch is reported
                // with the unknown-error code and a fixed text.
                if (needPay != totalMoney)
                {
                    meta.ErrorCode = ErrorCode.触发系统错误机制但未知的异常.GetHashCode().ToString();
                    meta.ErrorMsg = "金额有误";
                    res.Meta = meta;
                    return res;
                }

                // Takes the first merchant that is not soft-deleted and belongs to the token's
                // user; a user with no such merchant cannot top up.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => x.IsDelete == false && x.UserId == token.UserId);

                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.商户不存在.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.商户不存在.GetDescriptionFromEnumValue();
                    res.Meta = meta;
                    return res;
                }
                // The same unit of work is passed into the processor below, so the recharge it
                // writes belongs to this transaction.
                IUnitOfWork unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
                using (ITransaction transaction = unitOfWork.BeginTransaction())
                {
                    // The final true makes the argument inherited, so dependencies Ninject builds
                    // for the processor that ask for "unitOfWork" get this instance too.
                    ConstructorArgument argument = new ConstructorArgument("unitOfWork", unitOfWork, true);
                    RechargeDirectProcessor rechargeDirectProcessor = Ioc.Kernel.Get<RechargeDirectProcessor>(argument);

                    try
                    {
                        // ActualMoney and Money come from NeedPay and TotalMoney, which the check
                        // above has already forced to be equal. Operator is set to the merchant's
                        // own user id.
                        Recharge recharge = new Recharge()
                        {
                            UserId = token.UserId,
                            ActualMoney = needPay,//实际到账余额
                            Money = totalMoney,//充值金额
                            Status = RechargeStatusEnum.未支付,//充值状态(已支付/未支付)
                            ApplicationTime = DateTime.Now,//申请时间
                            Operator = merchant.UserId,//操作者id（为null表示是用户自己充值）
                            UserType = merchant.UserType,//充值用户类型（用户/司机/商户)
                            UserName = merchant.Name,//充值用户名
                        };

                        // An empty or missing Activity leaves the property at whatever Recharge
                        // starts with.
                        if (!string.IsNullOrEmpty(activity))
                        {
                            recharge.Activity = activity;
                        }

                        recharge.PaymentMode = PaymentModeEnum.AliPay;//充值方式
                        // RechargeCode is also sent to Alipay as out_trade_no, which links the
                        // payment back to this recharge row.
                        recharge.RechargeCode = MyRandom.GetRandomRechargeOrderNumber();//充值单号
                        recharge.TransactionNo = "";//交易单号
                        recharge.RechargeTime = null;//充值时间
                        // RechargeWithoutPay writes the unpaid record; on failure its error code
                        // and message go straight into meta.
                        ActionResult action = rechargeDirectProcessor.RechargeWithoutPay(recharge);
                        if (!action.IsSuccess)
                        {
                            meta.ErrorCode = action.ErrorCode.GetHashCode().ToString();
                            meta.ErrorMsg = action.Message;
                            res.Meta = meta;
                            // This return leaves the using block without Commit or RollBack being
                            // called on the transaction.
                            return res;
                        }
                        string extra_common_param = "";
                        if (!string.IsNullOrEmpty(activity))
                        {
                            extra_common_param = activity;
                        }
                        //下单逻辑
                        //收款类型
                        string payment_type = BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Payment_type;
                        //通知url
                        string notify_url = BELVADEX.Caller.WorkerApi.Common.Alipay.Config.NotifyUrl;
                        // service, payment_type, notify_url, show_url and it_b_pay all come from
                        // the Alipay Config class; only the order number, amount, subject and body
                        // vary per request.
                        string service = BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Service;
                        //卖家支付宝账号
                        string seller_email = BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Seller_id;
                        //商户单号
                        string out_trade_no = recharge.RechargeCode;
                        //商户网站订单系统中唯一订单号，必填
                        //订单名称
                        string subject = "示例平台商户充值";
                        //付款金额
                        string total_fee = needPay.ToString();
                        //订单描述

                        string body = "示例平台商户充值";
                        //商品展示地址
                        string show_url = BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Show_url;
                        //支付宝支付完成后是否关闭
                        string it_b_pay = BELVADEX.Caller.WorkerApi.Common.Alipay.Config.It_b_pay;
                        //用户ip
                        string exter_invoke_ip = "";

                        //把请求参数打包成数组
                        SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();

                        // SortedDictionary keeps the keys in ordinal order, so the pairs reach
                        // BuildRequestParaToString sorted by name whatever order they are added
                        // in.
                        sParaTemp.Add("partner", BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Partner);
                        sParaTemp.Add("seller_id", BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Seller_id);
                        sParaTemp.Add("_input_charset", BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Input_charset.ToLower());
                        sParaTemp.Add("service", service);//移动支付产品类型
                        sParaTemp.Add("payment_type", payment_type);
                        sParaTemp.Add("notify_url", notify_url);
                        sParaTemp.Add("out_trade_no", out_trade_no);
                        sParaTemp.Add("subject", subject);
                        // needPay.ToString() keeps the scale the client sent, so "12.5" goes out
                        // as 12.5 and "12.50" as 12.50, in the current culture's format.
                        sParaTemp.Add("total_fee", total_fee);
                        sParaTemp.Add("body", body);
                        sParaTemp.Add("show_url", show_url);
                        sParaTemp.Add("it_b_pay", it_b_pay);
                        // The same Input_charset setting is lowercased for the _input_charset
                        // parameter above and used here as the encoding name.
                        Encoding code = Encoding.GetEncoding(BELVADEX.Caller.WorkerApi.Common.Alipay.Config.Input_charset);
                        // Whatever string BuildRequestParaToString returns is handed to the client
                        // unchanged as AlipaySign.
                        string strRequestData = Submit.BuildRequestParaToString(sParaTemp, code);
                        res.Body = new AlipaySignResponse() { AlipaySign = strRequestData };
                        // Commit runs only after the request string exists, so a failure while
                        // building it reaches the catch below and rolls the recharge back.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolls back and rethrows, so the outer catch logs the error and reports
                        // the generic failure code.
                        transaction.RollBack();
                        throw ex;
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches everything from the token check onward, including rethrows from the
                // transaction block; meta becomes the unknown-error code and is assigned below.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.触发系统错误机制但未知的异常.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.触发系统错误机制但未知的异常.GetDescriptionFromEnumValue();
            }
            // Reached on success and after the outer catch; the early-return paths set Meta
            // themselves.
            res.Meta = meta;
            return res;
        }
        /// <summary>
        /// 充值支微信请求下单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async System.Threading.Tasks.Task<BaseResponse<WxpaySignResponse>> GetWxpaySign(JObject obj)
        {
            // Same input contract and checks as the Alipay action; the two differ only after the
            // recharge row is written.
            BaseResponse<WxpaySignResponse> res = new BaseResponse<WxpaySignResponse>();

            if (obj == null)
            {
                res.Meta = new Meta() { ErrorCode = ErrorCode.参数不完整或不正确.GetHashCode().ToString(), ErrorMsg = ErrorCode.参数不完整或不正确.GetDescriptionFromEnumValue() };
                return res;
            }
            dynamic acceptform = obj;

            Meta meta = new Meta() { ErrorCode = ErrorCode.成功.GetHashCode().ToString(), ErrorMsg = ErrorCode.成功.GetDescriptionFromEnumValue() };

            // Up to the merchant lookup this mirrors the Alipay action step for step, with the
            // same error codes and messages.
            try
            {
                string tokenStr = acceptform.Token?.ToString();
                string activity = acceptform.Activity?.ToString();
                string _needPay = acceptform.NeedPay?.ToString();
                string _totalMoney = acceptform.TotalMoney?.ToString();

                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.SessionTokenNotNull.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.SessionTokenNotNull.GetDescriptionFromEnumValue();
                    res.Meta = meta;
                    return res;
                }

                // When the token fails verification, meta is returned as VerifyToken set it.
                var token = new Helper().VerifyToken(tokenStr, ref meta);

                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }
                decimal needPay = 0, totalMoney = 0;

                if (string.IsNullOrEmpty(_needPay) || !decimal.TryParse(_needPay, out needPay))
                {
                    meta.ErrorCode = ErrorCode.参数不完整或不正确.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}必须为数字", "NeedPay");
                    res.Meta = meta;
                    return res;
                }

                if (string.IsNullOrEmpty(_totalMoney) || !decimal.TryParse(_totalMoney, out totalMoney))
                {
                    meta.ErrorCode = ErrorCode.参数不完整或不正确.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}必须为数字", "TotalMoney");
                    res.Meta = meta;
                    return res;
                }

                // Equal amounts are required here as well; a mismatch gives the unknown-error code
                // with a fixed text.
                if (needPay != totalMoney)
                {
                    meta.ErrorCode = ErrorCode.触发系统错误机制但未知的异常.GetHashCode().ToString();
                    meta.ErrorMsg = "金额有误";
                    res.Meta = meta;
                    return res;
                }

                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => x.IsDelete == false && x.UserId == token.UserId);

                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.商户不存在.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.商户不存在.GetDescriptionFromEnumValue();
                    res.Meta = meta;
                    return res;
                }
                // The processor is built with this unit of work, so the recharge row commits or
                // rolls back with this transaction.
                IUnitOfWork unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
                using (ITransaction transaction = unitOfWork.BeginTransaction())
                {
                    ConstructorArgument argument = new ConstructorArgument("unitOfWork", unitOfWork, true);
                    RechargeDirectProcessor rechargeDirectProcessor = Ioc.Kernel.Get<RechargeDirectProcessor>(argument);

                    try
                    {
                        Recharge recharge = new Recharge()
                        {
                            UserId = token.UserId,
                            ActualMoney = needPay,//实际到账余额
                            Money = totalMoney,//充值金额
                            Status = RechargeStatusEnum.未支付,//充值状态(已支付/未支付)
                            ApplicationTime = DateTime.Now,//申请时间
                            Operator = merchant.UserId,//操作者id（为null表示是用户自己充值）
                            UserType = merchant.UserType,//充值用户类型（用户/司机/商户)
                            UserName = merchant.Name,//充值用户名
                        };

                        if (!string.IsNullOrEmpty(activity))
                        {
                            recharge.Activity = activity;
                        }

                        // Marked as a WeChat payment; everything else about the record matches the
                        // Alipay action.
                        recharge.PaymentMode = PaymentModeEnum.Wechart;//充值方式
                        recharge.RechargeCode = MyRandom.GetRandomRechargeOrderNumber();//充值单号
                        recharge.TransactionNo = "";//交易单号
                        recharge.RechargeTime = null;//充值时间
                        // If RechargeWithoutPay fails, the method returns its error without
                        // calling Commit.
                        ActionResult action = rechargeDirectProcessor.RechargeWithoutPay(recharge);
                        if (!action.IsSuccess)
                        {
                            meta.ErrorCode = action.ErrorCode.GetHashCode().ToString();
                            meta.ErrorMsg = action.Message;
                            res.Meta = meta;
                            return res;
                        }

                        // These fields form the unified-order request; out_trade_no again links
                        // the payment to this recharge.
                        WxPayData data = new WxPayData();
                        data.SetValue("out_trade_no", recharge.RechargeCode);//订单号
                        data.SetValue("body", "示例平台服务");//商品或支付单简要描述
                        // WeChat takes the amount in integer fen, so yuan are multiplied by 100.
                        // For example 12.34 gives 1234. Convert.ToInt32 rounds halves to even, so
                        // 12.345 gives 1234.5 and then 1234.
                        data.SetValue("total_fee", Convert.ToInt32(needPay * 100));//订单总金额，单位分
                        data.SetValue("trade_type", "APP");
                        // attach takes the raw activity value, which may be null when the client
                        // sent none.
                        data.SetValue("attach", activity);//附加数据
                        try
                        {
                            // The request object is replaced by the parsed response, so the
                            // GetValue calls below read WeChat's reply.
                            data = WxPayApi.UnifiedOrder(data, 6);//调用统一下单接口
                        }
                        catch (System.TimeoutException ex)
                        {
                            // Only a timeout gets its own error code; this return leaves the
                            // transaction uncommitted. Other exceptions reach the outer catch
                            // through the rollback handler.
                            meta.ErrorCode = ErrorCode.微信下单超时.GetHashCode().ToString();
                            meta.ErrorMsg = ErrorCode.微信下单超时.GetDescriptionFromEnumValue();
                            res.Meta = meta;
                            return res;
                        }

                        // GetValue results are null-safe here, so a reply missing either code
                        // counts as a failure and goes to the else branch.
                        string result_code = data.GetValue("result_code")?.ToString();
                        string return_code = data.GetValue("return_code")?.ToString();
                        string return_msg = data.GetValue("return_msg")?.ToString();
                        //返回值中必须包涵result_code,return_mgs
                        if (result_code == "SUCCESS" && return_code == "SUCCESS")
                        {
                            // This second parameter set is what the mobile app needs to start
                            // payment. It carries the prepay_id from the reply, a fresh nonce and
                            // timestamp, and a sign made from these values.
                            WxPayData requestData = new WxPayData();

                            requestData.SetValue("appid", WxPayConfig.APPID);
                            requestData.SetValue("partnerid", WxPayConfig.MCHID);
                            requestData.SetValue("prepayid", data.GetValue("prepay_id"));
                            requestData.SetValue("package", "Sign=WXPay");
                            requestData.SetValue("noncestr", WxPayApi.GenerateNonceStr());
                            requestData.SetValue("timestamp", WxPayApi.GenerateTimeStamp());
                            // MakeSign runs only after the other six fields are in requestData,
                            // and sign is added last.
                            requestData.SetValue("sign", requestData.MakeSign());

                            // The signed values are copied into string fields for the JSON body,
                            // one field per key set above.
                            WxpayParam wxpayParam = new WxpayParam();
                            wxpayParam.appid = requestData.GetValue("appid").ToString();
                            wxpayParam.partnerid = requestData.GetValue("partnerid").ToString();
                            wxpayParam.prepayid = requestData.GetValue("prepayid").ToString();
                            wxpayParam.package = requestData.GetValue("package").ToString();
                            wxpayParam.noncestr = requestData.GetValue("noncestr").ToString();
                            wxpayParam.timestamp = requestData.GetValue("timestamp").ToString();
                            wxpayParam.sign = requestData.GetValue("sign").ToString();
                            res.Body = new WxpaySignResponse() { WxpaySign = wxpayParam };
                        }
                        else
                        {
                            // The message joins the enum's description and WeChat's return_msg
                            // with a comma, for example "description,reason"; a null return_msg
                            // leaves only the comma.
                            meta.ErrorCode = ErrorCode.微信下单未成功.GetHashCode().ToString();
                            meta.ErrorMsg = ErrorCode.微信下单未成功.GetDescriptionFromEnumValue()+"," + return_msg;
                            res.Meta = meta;
                            return res;
                        }

                        // Reached only when both codes were SUCCESS, so an unpaid recharge is kept
                        // only when the client got a prepay id.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolls back and rethrows to the outer handler, which logs the error and
                        // sets the generic failure meta.
                        transaction.RollBack();
                        throw ex;
                    }

                }


            }
            catch (Exception ex)
            {
                // Logs the message with the exception and replaces meta with the unknown-error
                // code before the shared return below.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.触发系统错误机制但未知的异常.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.触发系统错误机制但未知的异常.GetDescriptionFromEnumValue();

            }
            // A fully successful call returns the success meta set at the start together with the
            // WxpaySign body.
            res.Meta = meta;
            return res;
        }
    }
}
