/*
 * Starts a WeChat Pay app payment for a worker's recharge and later checks whether it was paid.
 * GetWxpayParam verifies the token, finds the matching worker, and rejects bad amounts. It then
 * creates a waiting recharge through RechargeDirectProcessor and calls the unified-order API with
 * the recharge code as the trade number. Finally it signs the prepay data the client app needs.
 * Every failure path sets meta's error code and message and returns null. CheckRechargePayStatus
 * hands the recharge code back to the same processor.
 */
using DomainModel.Contract;
using DomainModel.Enum;
using System;
using System.Linq;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
using BELVADEX.Caller.WorkerApi.Models.Common;
using DomainModel.Service;
using DomainModel.Aggregate;
using BELVADEX.Caller.Framework.Random;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Repository;
using BELVADEX.Caller.DI;
using Ninject;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    /// <summary>
    /// （BELVADEX.Caller.WorkerApi.Framework.Common.WxpayService）
    /// </summary>
    public class WxpayService
    {
        /// <summary>
        /// 创建微信支付需要参数
        /// </summary>
        /// <param name="acceptform"></param>
        /// <returns>
        /// WxpayParam 微信支付参数
        /// </returns>
        public WxpayParam GetWxpayParam(dynamic acceptform, ref WebApiCommon.Meta meta)
        {
            // VerifyToken fills meta with the failure reason, so a null token simply returns null.
            IToken token = new Helper().VerifyToken(acceptform.Token?.ToString(), ref meta);
            // VerifyToken has already written the failure reason into meta, so this path returns
            // without touching meta again.
            if (token == null)
            {
                return null;
            }

            var workerModel = DI.Ioc.Kernel.Get<IWorkerRepository>().First(x => x.UserId == token.UserId);
            // Finding no worker for the token's user is reported as a login error rather than a
            // general failure.
            if(workerModel == null)
            {
                meta.ErrorCode = DomainModel.Enum.ErrorCode.LoginError.GetHashCode().ToString();
                meta.ErrorMsg = DomainModel.Enum.ErrorCode.LoginError.GetDescriptionFromEnumValue();
                return null;
            }

            //创建充值单
            decimal actualmoney = Convert.ToDecimal(acceptform.NeedPay?.ToString());
            decimal totalmoney = Convert.ToDecimal(acceptform.TotalMoney?.ToString());
            // NeedPay must equal TotalMoney, be positive, and have at most two decimals. For
            // example, 10.50 and 10.50 pass. A value of 10.505 fails because rounding it to two
            // places changes the value.
            if(actualmoney != totalmoney || actualmoney <= 0 || actualmoney != decimal.Round(actualmoney, 2))
            {
                meta.ErrorCode = DomainModel.Enum.ErrorCode.Failed.GetHashCode().ToString();
                meta.ErrorMsg = "金额有误";
                return null;
            }
            Recharge recharge = new Recharge()
            {
                UserId = token.UserId,
                ActualMoney = actualmoney,
                Money = totalmoney,
                Status = DomainModel.Enum.RechargeStatusEnum.Wait,
                ApplicationTime = DateTime.Now,
                Operator = workerModel.UserId,
                UserType = workerModel.UserType,
                UserName = workerModel.Name
            };
            //是否参加了优惠
            if (!string.IsNullOrEmpty(acceptform.Activity?.ToString()))
            {
                // Activity is copied only when it is non-empty, so the recharge keeps its default
                // otherwise.
                recharge.Activity = acceptform.Activity?.ToString();
            }
            recharge.PaymentMode = PaymentModeEnum.Wechart;
            // This recharge code becomes out_trade_no below, which ties the WeChat order to this
            // recharge record.
            recharge.RechargeCode = MyRandom.GetRandomRechargeOrderNumber();
            recharge.TransactionNo = "";
            recharge.RechargeTime = null;

            var processor = DI.Ioc.Kernel.Get<RechargeDirectProcessor>();
            // The recharge is handed to the processor before WeChat is called, so it exists even
            // if ordering fails later.
            processor.RechargeWithoutPay(recharge);

            WxPayData data = new WxPayData();
            data.SetValue("out_trade_no", recharge.RechargeCode);
            data.SetValue("body", "示例商户");
            data.SetValue("total_fee", Convert.ToInt32(Convert.ToDecimal(acceptform.NeedPay?.ToString()) * 100));
            data.SetValue("trade_type", "APP");
            data.SetValue("attach", acceptform.Activity?.ToString()); //附加数据

            try
            {
                // Only TimeoutException is turned into an error result here. Any other exception
                // from the call propagates to the caller.
                data = WxPayApi.UnifiedOrder(data, 6);//调用统一下单接口
            }
            catch (TimeoutException)
            {
                meta.ErrorCode = ErrorCode.WxPayApiTimeOutError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.WxPayApiTimeOutError.GetDescriptionFromEnumValue();
                return null;
            }
            
            string return_code = data.GetValue("return_code").ToString();
            string return_msg = data.GetValue("return_msg").ToString();
            // The order counts as failed if return_code is FAIL or result_code is anything but
            // SUCCESS, including when it is missing. WeChat's return_msg is then appended to the
            // error message.
            if (return_code == "FAIL" || data.GetValue("result_code")?.ToString() != "SUCCESS") //调用统一下单接口出错
            {
                meta.ErrorCode = ErrorCode.CallUnifiedOrderError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.CallUnifiedOrderError.GetDescriptionFromEnumValue() + "," + return_msg;
                return null;
            }
            // This is a second, separate parameter set in the form the client app's payment call
            // expects.
            WxPayData wxdata = new WxPayData();
            wxdata.SetValue("appid", WxPayConfig.APPID);
            wxdata.SetValue("partnerid", WxPayConfig.MCHID);
            wxdata.SetValue("prepayid", data.GetValue("prepay_id"));
            wxdata.SetValue("package", "Sign=WXPay");
            wxdata.SetValue("noncestr", WxPayApi.GenerateNonceStr());
            wxdata.SetValue("timestamp", WxPayApi.GenerateTimeStamp());
            // The sign is added last so it is computed from the six fields set above it.
            wxdata.SetValue("sign", wxdata.MakeSign());

            WxpayParam wx = new WxpayParam();
            wx.appid = wxdata.GetValue("appid").ToString();
            wx.partnerid = wxdata.GetValue("partnerid").ToString();
            wx.prepayid = wxdata.GetValue("prepayid").ToString();
            wx.package = wxdata.GetValue("package").ToString();
            wx.noncestr = wxdata.GetValue("noncestr").ToString();
            wx.timestamp = wxdata.GetValue("timestamp").ToString();
            wx.sign = wxdata.GetValue("sign").ToString();
            // Success is written to meta only after every step above has completed.
            meta.ErrorCode = ErrorCode.Succeeded.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Succeeded.GetDescriptionFromEnumValue();
            return wx;
        }

        /// <summary>
        /// 验证充值记录是否支付成功
        /// </summary>
        /// <param name="rechargeCode">充值单号</param>
        /// <returns>
        /// bool
        /// </returns>
        public bool CheckRechargePayStatus(string rechargeCode)
        {
            // The processor is resolved on each call, and only its IsSuccess flag is returned.
            var processor = DI.Ioc.Kernel.Get<RechargeDirectProcessor>();
            return processor.CheckRechargePayStatus(rechargeCode).IsSuccess;
        }
    }
}
