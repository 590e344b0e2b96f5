/*
 * Starts an Alipay top-up for a logged-in worker and reports whether a top-up has been paid.
 * GetAlipaySign verifies the form's token and loads the worker. It then checks the amounts and
 * saves an unpaid recharge record. Last, it builds the Alipay request parameter string from Config
 * values and that record's code. Errors and success are reported through the ref Meta, and null is
 * returned on any failure. CheckRechargePayStatus takes the recharge code that was sent as
 * out_trade_no and asks RechargeDirectProcessor for that order's pay status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BELVADEX.Caller.Framework.Random;
using BELVADEX.Caller.WorkerApi.Common.Alipay;
using BELVADEX.Caller.DI;
using DomainModel.Aggregate;
using DomainModel.Repository;
using System.Data.OleDb;
using BELVADEX.Caller.Framework.Log;
using System.Net.Http;
using DomainModel.Enum;
using DomainModel.Service;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Contract;
using BELVADEX.Caller.Framework.Utils;
using WebApiCommon;
using Ninject;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    /// <summary>
    /// 支付宝
    /// </summary>
    public class AlipayService
    {
        #region 支付宝web端接口以及回调地址service
        /// <summary>
        /// 生成一个支付信息并返回该支付的数据
        /// </summary>
        /// <param name="acceptform">充值表单数据</param>
        /// <param name="meta">返回的状态信息</param>
        /// <returns></returns>
        public string GetAlipaySign(dynamic acceptform, ref Meta meta)
        {
            // A null token ends the call with null; this method sets no meta fields in that case.
            IToken token = new Helper().VerifyToken(acceptform.Token?.ToString(), ref meta);
            if (token == null)
            {
                return null;
            }
            else
            {
                // A valid token whose user has no worker record is still reported as TokenInvalid,
                // so callers can't tell the two cases apart.
                IWorker worker = DI.Ioc.Kernel.Get<IWorkerRepository>().First(x => x.UserId == token.UserId);
                if (worker == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.TokenInvalid).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenInvalid);
                    return null;
                }
                else
                {
                    //将共有的服务器传入过来的数据转换为同一个格式
                    decimal ActualMoney = Convert.ToDecimal(acceptform.NeedPay?.ToString());
                    decimal TotalMoney = Convert.ToDecimal(acceptform.TotalMoney?.ToString());
                    // Both amounts must match exactly and be positive: NeedPay "50" with
                    // TotalMoney "50" passes, while "50" against "60", or "0" against "0", gives
                    // RechargeNumberError.
                    if (ActualMoney <= 0 || ActualMoney != TotalMoney)
                    {
                        meta.ErrorCode = ((int)ErrorCode.RechargeNumberError).ToString();
                        meta.ErrorMsg = "金额有误";
                        return null;
                    }
                    //0：生成一个支付的信息（订单记录）
                    else
                    {
                        // The order is stored before any payment as Untreatted, with an empty
                        // TransactionNo and a null RechargeTime, so a record exists for the
                        // out_trade_no that Alipay will refer to.
                        Recharge recharge = new Recharge();
                        recharge.UserId = token.UserId;
                        recharge.ActualMoney = ActualMoney;
                        recharge.Money = TotalMoney;
                        recharge.Status = RechargeStatusEnum.Untreatted;
                        recharge.ApplicationTime = DateTime.Now;
                        recharge.Operator = worker.UserId;
                        recharge.UserType = worker.UserType;
                        recharge.UserName = worker.Name;
                        // This code is reused below as out_trade_no, which is what ties the Alipay
                        // request to this recharge row.
                        recharge.RechargeCode = MyRandom.GetRandomRechargeOrderNumber();
                        // Activity is copied only when it is present and non-empty; otherwise the
                        // record keeps its default.
                        if (acceptform.Activity!=null && !string.IsNullOrEmpty(acceptform.Activity.ToString()))
                        {
                            recharge.Activity = acceptform.Activity.ToString();
                        }

                        // AliPay is recorded as the payment mode for this order.
                        recharge.PaymentMode = PaymentModeEnum.AliPay;
                        recharge.TransactionNo = "";
                        recharge.RechargeTime = null;

                        //添加充值订单.
                        DI.Ioc.Kernel.Get<RechargeDirectProcessor>().RechargeWithoutPay(recharge);

                        // total_fee takes NeedPay as the client sent its text, not the parsed
                        // decimal, so "50.00" goes out as "50.00".
                        string NeedPay = acceptform.NeedPay?.ToString();
                        string Activity = "";
                        if (acceptform.Activity != null && !string.IsNullOrEmpty(acceptform.Activity.ToString()))
                        {
                            Activity = acceptform.Activity.ToString();
                        }

                        #region 支付宝参数
                        //产品类型(固定值：支付宝支付)
                        string payment_type = Config.Payment_type;
                        //回调地址(消息推送)
                        string notify_url = Config.NotifyUrl;
                        //接口名称(交易类型)及消息真伪验证
                        string service = Config.Service;
                        //合作商户号
                        string seller_id = Config.Seller_id;
                        //商户订单号
                        string out_trade_no = recharge.RechargeCode;
                        //订单名称
                        string subject = "助家生活";
                        //付款总金额
                        string total_fee = NeedPay;
                        //订单描述
                        string body = "助家生活";
                        //商品展示地址
                        string show_url = Config.Show_url;
                        //超时时间
                        string it_b_pay = Config.It_b_pay;
                        // 钓鱼时间戳
                        string anti_phishing_key = "";

                        //把请求参数打包成数组
                        SortedDictionary<string, string> sParaTemp = new SortedDictionary<string, string>();
                        // The parameters go into a SortedDictionary, so they are held in key order
                        // when passed to Submit.BuildRequestParaToString.
                        sParaTemp.Add("partner", Config.Partner);
                        sParaTemp.Add("seller_id", Config.Seller_id);
                        // The charset is sent lowercased, while the Encoding below is looked up
                        // from the same Config.Input_charset value.
                        sParaTemp.Add("_input_charset", Config.Input_charset.ToLower());
                        sParaTemp.Add("service", service);
                        sParaTemp.Add("payment_type", payment_type);
                        sParaTemp.Add("notify_url", notify_url);
                        sParaTemp.Add("out_trade_no", out_trade_no);
                        sParaTemp.Add("subject", subject);
                        sParaTemp.Add("total_fee", total_fee);
                        sParaTemp.Add("body", body);
                        sParaTemp.Add("show_url", show_url);
                        sParaTemp.Add("it_b_pay", it_b_pay);

                        //待请求参数数组
                        Encoding code = Encoding.GetEncoding(Config.Input_charset);
                        string sHtmlText = Submit.BuildRequestParaToString(sParaTemp, code);

                        // Only this path sets ErrorCode.None, so a null return always comes with a
                        // failure code set here or none set at all.
                        meta.ErrorCode = ((int)ErrorCode.None).ToString();
                        meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.None);
                        return sHtmlText;

                        #endregion
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// Returns only the IsSuccess flag of the processor's result for this code, so any detail
        /// in that result is dropped.
        /// </summary>
        public bool CheckRechargePayStatus(string RechargeCode)
        {
            return DI.Ioc.Kernel.Get<RechargeDirectProcessor>().CheckRechargePayStatus(RechargeCode).IsSuccess;
        }
    }
}
