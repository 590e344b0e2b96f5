/*
 * Handles Alipay's asynchronous payment notification. It collects every posted form field and
 * checks the signature through Notify. For a finished or successful trade, it marks the matching
 * recharge as paid and books an account entry through RechargeDirectProcessor. The reply is the
 * plain text "success" or "fail", and a repeated notice for an order that is already recharged is
 * answered "success" again.
 */
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Service;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Common.Alipay;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Web
{
    public class AlipayNotifyUrl : System.Web.UI.Page
    {
        private static readonly AlipayService alipayService = new AlipayService();

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The key-sorted map of all form fields is logged and passed to Verify with
                // notify_id and sign. An empty form skips verification and gets a plain message
                // instead.
                SortedDictionary<string, string> sArray = GetRequestPost();
                LoggerHelper.Info(string.Join("&", sArray.Select(x => x.Key + "=" + x.Value)));
                if (sArray.Count > 0)
                {
                    var notify = new Notify();
                    bool verifyResult = notify.Verify(sArray, Request.Form["notify_id"], Request.Form["sign"]);
                    LoggerHelper.Info("notify_id:" + Request.Form["notify_id"] + " sign:" + Request.Form["sign"]);
                    if (verifyResult)
                    {
                        string out_trade_no = Request.Form["out_trade_no"];
                        string trade_no = Request.Form["trade_no"];
                        string total_fee = Request.Form["total_fee"];
                        string trade_status = Request.Form["trade_status"];
                        LoggerHelper.Info("out_trade_no:" + out_trade_no + " trade_no:" + trade_no + " total_fee:" + total_fee + " trade_status"+ trade_status);
                        // Any other status, or a recharge that CheckRechargePayStatus rejects,
                        // still falls through to "success", so the notice is acknowledged without
                        // changing any data.
                        if (Request.Form["trade_status"] == "TRADE_FINISHED" || Request.Form["trade_status"] == "TRADE_SUCCESS")
                        {
                            if (alipayService.CheckRechargePayStatus(out_trade_no))
                            {
                                DateTime now = DateTime.Now;
                                // The recharge is found by its own code, which Alipay sends back
                                // as out_trade_no.
                                var recharge = Ioc.Kernel.Get<DomainModel.Repository.IRechargeRepository>().First(x => x.RechargeCode == out_trade_no);
                                // This is the guard against duplicate notifications: an order
                                // already marked Recharged is acknowledged, and the request ends
                                // before a second account entry is written.
                                if (recharge?.Status == RechargeStatusEnum.Recharged)
                                {
                                    LoggerHelper.Info(" trade_no:" + trade_no + " Recharge充值 支付宝重复回调");
                                    Response.Write("success");
                                    Context.ApplicationInstance.CompleteRequest();
                                    return;
                                }

                                recharge.Status = DomainModel.Enum.RechargeStatusEnum.Recharged;  //充值成功状态
                                recharge.TransactionNo = trade_no;
                                recharge.RechargeTime = now;

                                // The account entry uses Alipay's trade number as its code and
                                // remark, and it uses the same timestamp as the recharge.
                                AccountDetail accountDetail = new AccountDetail();
                                accountDetail.Code = trade_no;
                                accountDetail.Time = now;
                                // Money is copied only when ActualMoney equals the paid total_fee,
                                // for example 100.00 against "100.00". On a mismatch, Money keeps
                                // the value AccountDetail starts with.
                                if (recharge.ActualMoney.Equals(Convert.ToDecimal(total_fee)))
                                {
                                    accountDetail.Money = recharge.Money;//正常情况下，充值金额要等于回调的金额
                                }
                                accountDetail.OwnerId = recharge.UserId;
                                accountDetail.OperateOwnerId = recharge.Operator;
                                accountDetail.OperateType = AccountDetailOperateTypeEnum.Recharge;
                                accountDetail.Remark = "流水号：" + trade_no;
                                // Only a positive amount reaches RechargeEx. Otherwise no
                                // processor is called here, and the reply is still "success".
                                if (accountDetail.Money > 0)
                                {
                                    var res = Ioc.Kernel.Get<RechargeDirectProcessor>().RechargeEx(recharge, accountDetail);//记录平台流水 扣减平台保证金金额                  
                                    // A failed RechargeEx answers "fail" and ends the request
                                    // before the success log.
                                    if (!res.IsSuccess)
                                    {
                                        LoggerHelper.Info(" trade_no:" + trade_no + " Recharge充值失败");
                                        Response.Write("fail");
                                        Context.ApplicationInstance.CompleteRequest();
                                        return;
                                    }
                                }
                            }
                        }

                        LoggerHelper.Info("success");
                        Response.Write("success");
                    }
                    else
                    {
                        LoggerHelper.Info("fail");
                        Response.Write("fail");
                    }
                }
                else
                {
                    Response.Write("无通知参数");
                }

            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message,ex);
                Response.Write("fail");
            }
        }

        /// <summary>
        /// 获取模块化提交对象
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<string, string> GetRequestPost()
        {
            int i = 0;
            SortedDictionary<string, string> sArray = new SortedDictionary<string, string>();
            NameValueCollection coll;
            string[] requestItem;
            coll = Request.Form;
            requestItem = coll.AllKeys;
            // AllKeys lists each form name once, and Form[name] joins repeated values with commas,
            // so each key appears once in the map.
            for (i = 0; i < requestItem.Length; i++)
            {
                sArray.Add(requestItem[i], Request.Form[requestItem[i]]);
            }
            return sArray;
        }
    }
}
