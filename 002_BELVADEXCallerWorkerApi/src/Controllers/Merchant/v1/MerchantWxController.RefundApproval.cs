/*
 * Handles a merchant's approval, from the WeChat side, of a refund on one order, given a token, an
 * order id and an amount. The request is checked first, and a cache entry keyed on user, order and
 * amount turns away a repeat of the same approval while the entry is cached. Inside one
 * transaction the method loads the merchant and the order. A paid order has its pending refund
 * application split over its WeChat payments, while any other unfinished order gets a refund
 * started through the order processor. The audit processor then passes the application, the
 * transaction commits and a background refund job is queued; any exception rolls back and the
 * attempt is retried.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.OrderAggregate;

using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Service;
using Ninject;
using Ninject.Parameters;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using Helper = BELVADEX.Caller.WorkerApi.Framework.Common.Helper;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantWxController : ApiController
    {
         

        /// <summary>
        /// 商家同意微信端传来的
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> AgreeRefundByOrderId(dynamic obj)
        {
            // A null body returns at once with ParameterError, before any token check or cache
            // write.
            var result = new BaseResponse<object>();
            if (obj == null)
            {
                result.Meta = new Meta() { ErrorCode = ((int)ErrorCode.ParameterError).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParameterError) };
                return result;
            }

            // Meta starts as Success and each later step overwrites it. Whatever it holds when the
            // method ends is copied into the response at the bottom.
            var Meta = new Meta()
            {
                ErrorCode = ((int)ErrorCode.Success).ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };

            try
            {
                // Each field is read from the dynamic body and turned into a string. A null member
                // gives null through ?., and the checks below turn that into an error response.
                string Token = obj.Token?.ToString(); string OrderId = obj.OrderId?.ToString(); string RefundAmount = obj.RefundAmount?.ToString();

                if (string.IsNullOrWhiteSpace(Token))
                {
                    Meta.ErrorCode = ((int)ErrorCode.TokenIsNull).ToString();
                    Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenIsNull);
                    result.Meta = Meta;
                    return result;
                }

                // On failure VerifyToken returns null and has already written its own error into
                // Meta through the ref argument, so the caller only attaches Meta and returns.
                var token = new Helper().VerifyToken(Token, ref Meta);
                if (token == null)
                {
                    result.Meta = Meta;
                    return result;
                }

                Guid orderId;
                // The order id must parse as a Guid. Empty or malformed text returns
                // ParameterError with a fixed message.
                if (string.IsNullOrEmpty(OrderId) || !Guid.TryParse(OrderId, out orderId))
                {
                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                    Meta.ErrorMsg = "OrderId参数不正确";
                    result.Meta = Meta;
                    return result;
                }
                decimal refundamount = 0;
                // Only a positive amount that decimal.TryParse accepts gets past this check.
                if (string.IsNullOrEmpty(RefundAmount) || !decimal.TryParse(RefundAmount, out refundamount) || refundamount <= 0)
                {
                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                    Meta.ErrorMsg = "RefundAmount参数不正确";
                    result.Meta = Meta;
                    return result;
                }
                #region 接单入口同意退单，支持合并退单
                var header = HeaderHelper.GetHeaderValue(HttpContext.Current, "zjsh_version");
                // An absent header gives 100. Otherwise the dots are removed before parsing, so
                // "1.2.3" becomes 123. A header with other non-digit characters makes int.Parse
                // throw, and the outer catch turns that into UnknownError.
                var version = string.IsNullOrEmpty(header) ? 100 : int.Parse(header.Replace(".", ""));
                #region 暂时是旧版本接口
                {
                    // The key is built from the format field, filled with the token's user id, the
                    // order id and the parsed amount. The first request stores the body under it
                    // with the expired setting, and a later request with the same key is refused
                    // with RecordHasChanged.
                    string key = string.Format(_cahce_merchantwx_agree_refund, token.UserId, orderId, refundamount);
                    var keyvalue = CacheHelper.GetCache(key);
                    if (keyvalue == null)
                    {
                        // The entry is written before any database work, so it stays in place even
                        // if a later step fails or returns an error.
                        CacheHelper.SetCache(key, obj, expired);
                    }
                    else
                    {
                        Meta.ErrorCode = ((int)ErrorCode.RecordHasChanged).ToString();
                        Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.RecordHasChanged);
                        result.Meta = Meta;
                        return result;
                    }
                }
                #endregion

                #endregion

                // initCount counts the attempts, and sqlTimeOutErr is set only by the catch inside
                // the loop. The loop condition is checked after initCount has been incremented, so
                // a run that keeps throwing makes at most six attempts: the sixth brings the count
                // to 6, and 6 <= 5 ends the loop.
                int initCount = 0;
                bool sqlTimeOutErr = false;
                do
                {
                    initCount++;
                    sqlTimeOutErr = false;
                    // Each attempt takes a new unit of work and transaction, so a rolled-back
                    // attempt leaves nothing behind for the next one.
                    var unitOfWork = Ioc.Kernel.Get<DomainModel.Repository.IUnitOfWork>();
                    using (var transaction = unitOfWork.BeginTransaction())
                    {
                        try
                        {
                            // Marking the argument as inherited passes the same unit of work down
                            // to the dependencies Ninject builds for each requested type. This way
                            // the repositories and processors below all work inside this
                            // transaction.
                            ConstructorArgument parameter = new ConstructorArgument("unitOfWork", unitOfWork, true);
                            var auditProcessor = Ioc.Kernel.Get<AuditProcessor>(parameter);
                            var orderRepository = Ioc.Kernel.Get<DomainModel.Repository.IServiceOrderRepository>(parameter);
                            var merchantRepository = Ioc.Kernel.Get<DomainModel.Repository.IMerchantRepository>(parameter);
                            var orderProcessor = Ioc.Kernel.Get<ServiceOrderProcessor>(parameter);
                            var orderRefundApplilcationFormsRepository =
                                Ioc.Kernel.Get<DomainModel.Repository.IOrderRefundApplilcationFormsRepository>(parameter);
                            // Only a merchant that is not deleted, is enabled, accepts orders, has
                            // status 1 and belongs to the token's user is found. The User
                            // navigation is loaded because it is handed to the processors later.
                            var merchant = await merchantRepository.All.Include(x => x.User).Include(x => x.Services).FirstOrDefaultAsync(x => !x.IsDelete && x.IsEnable && x.AllowAcceptOrder && x.Status == 1 && x.UserId == token.UserId);
                            if (merchant == null)
                            {
                                Meta.ErrorCode = ((int)ErrorCode.MerchantNotExists).ToString();
                                Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MerchantNotExists);
                                result.Meta = Meta;
                                return result;
                            }
                            // The order must be this merchant's WeChat order and must be served by
                            // the token's user as a merchant. An order the merchant has deleted is
                            // treated as absent.
                            var order = await orderRepository.All.Include(o => o.Agent)
                                                .Include(o => o.Client)
                                                .Include(o => o.Coupon)
                                                .Include(o => o.Evaluation)
                                                .Include(o => o.PaymentRecord)
                                                .Include(o => o.PaymentRecord.Payments)
                                                .Include(o => o.Refunds)
                                                .Include(o => o.Notes)
                                                .Include(o => o.ServiceType)
                                                .Include(o => o.Pictures)
                                                .Include(o => o.OperatingRecords)
                                                .Include(a => a.OrderPayDetails)
                                                .FirstOrDefaultAsync(

                                    x => x.ServiceProviderId == token.UserId && (x.ServiceProviderType == UserTypeEnum.Merchant) &&
                                         x.Id == orderId && x.WxOrderMerchantId == merchant.Id && !x.MerchantDeleted);


                            if (order == null)
                            {
                                Meta.ErrorCode = ((int)ErrorCode.NoRecord).ToString();
                                Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NoRecord);
                                result.Meta = Meta;
                                return result;

                            }
                            // 取消申请记录
                            order.Refunds = orderRefundApplilcationFormsRepository.Find(o => o.Order.Id == orderId).ToList();
                            // The result starts as a failure and is replaced only by the branch
                            // taken below. The audit step runs only when that result reports
                            // success.
                            ActionResult refundResult = new ActionResult(false, "");
                            OrderRefundApplilcationForms orderRefundApplilcationForm = null;
                            if (order.Status == OrderStatusEnum.Paied)
                            {
                                #region 待服务状态的单退款


                                // Only the first untreated application that is not deleted is
                                // used. If the order has none, the approval has nothing to act on.
                                orderRefundApplilcationForm = order.Refunds?.FirstOrDefault(x =>
                                        !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Untreated);
                                if (orderRefundApplilcationForm == null)
                                {
                                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                                    Meta.ErrorMsg = "退款单不存在";
                                    result.Meta = Meta;
                                    return result;

                                }
                                // The approved amount may be lower than the applied amount but
                                // never higher.
                                if (refundamount > orderRefundApplilcationForm.RefundAmount)
                                {
                                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                                    Meta.ErrorMsg = "退款金额不能大于可退款金额";
                                    result.Meta = Meta;
                                    return result;

                                }
                                var refundCollections = new List<RefundDataCollection>();
                                // The comparison x.CanRefundMoneyLeft > 0 is false for a null
                                // value, so every payment that passes this filter has a value.
                                // That is why the loop below can read .Value directly.
                                var payments = order.PaymentRecord.Payments.Where(x => x.Startus == PaymentStatusEnum.Finish && x.PaymentMode == PaymentModeEnum.WeChat && x.CanRefundMoneyLeft > 0);
                                if (payments == null || payments.Count() == 0)
                                {
                                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                                    Meta.ErrorMsg = "没有支付记录";
                                    result.Meta = Meta;
                                    return result;

                                }
                                // The application amount is set to the approved one first.
                                // The refund is then spread over the payments in enumeration
                                // order, and each one takes at most what it has left. For example,
                                // with 80 to refund and payments with 50 and 60 left, the first
                                // gets 50 and the second gets 30. The remainder then goes
                                // negative, so no further entries are added.
                                if (orderRefundApplilcationForm.RefundAmount >= refundamount)
                                {
                                    // The application's amount is reduced to the approved amount
                                    // before the split.
                                    orderRefundApplilcationForm.SetRefundAmount(refundamount);
                                    decimal totalcanreturundprice = 0;
                                    decimal lastreundprice = refundamount;
                                    foreach (var item in payments)
                                    {
                                        // The total covers every filtered payment, including those
                                        // after the remainder reaches zero. It is compared with
                                        // the approved amount once the loop ends.
                                        totalcanreturundprice += item.CanRefundMoneyLeft.Value;
                                        if (lastreundprice > 0)
                                        {
                                            refundCollections.Add(new RefundDataCollection()
                                            {
                                                CreateTime = DateTime.Now,
                                                IsDelete = false,
                                                OrderID = order.Id,
                                                OrderRefundApplilcationForms = orderRefundApplilcationForm,
                                                OrderRefundID = orderRefundApplilcationForm.ApplicationFormsId,
                                                RefundAmount = lastreundprice > item.CanRefundMoneyLeft.Value ? item.CanRefundMoneyLeft.Value : lastreundprice,
                                                Status = OrderReundStatus.RefundWaitk,
                                                Target = item.PaymentTarget,
                                                PaymentID = item.Id,
                                                PaymentMode = item.PaymentMode,
                                                PaymentNumber = item.PaymentNumber

                                            });
                                        }
                                        lastreundprice = lastreundprice - item.CanRefundMoneyLeft.Value;

                                    }
                                    // If the payments together have less left than the approved
                                    // amount, the request fails. With 80 approved and 30 and 40
                                    // left, the total of 70 is below 80, so the response is an
                                    // error.
                                    if (refundamount > totalcanreturundprice)
                                    {
                                        Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                                        Meta.ErrorMsg = "退款金额不正确";
                                        result.Meta = Meta;
                                        return result;
                                    }
                                }
                                else if (orderRefundApplilcationForm.RefundAmount == refundamount)
                                {
                                    foreach (var item in payments)
                                    {
                                        refundCollections.Add(new RefundDataCollection()
                                        {
                                            CreateTime = DateTime.Now,
                                            IsDelete = false,
                                            OrderID = order.Id,
                                            OrderRefundApplilcationForms = orderRefundApplilcationForm,

                                            OrderRefundID = orderRefundApplilcationForm.ApplicationFormsId,
                                            RefundAmount = item.CanRefundMoneyLeft.Value,
                                            Status = OrderReundStatus.RefundWaitk,
                                            Target = item.PaymentTarget,
                                            PaymentID = item.Id,
                                            PaymentMode = item.PaymentMode,
                                            PaymentNumber = item.PaymentNumber

                                        });
                                    }
                                }
                                // The entries are attached to the tracked application, so they are
                                // saved with it when the transaction commits.
                                orderRefundApplilcationForm.RefundDataCollections = refundCollections;
                                refundResult = new ActionResult(true, "");
                                #endregion

                            }
                            else
                            {
                                #region 退款退单

                                // This branch depends on the enum order. Any status at or after
                                // App_Finish counts as finished and cannot be refunded here.
                                if (order.Status >= OrderStatusEnum.App_Finish)
                                {
                                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                                    Meta.ErrorMsg = "完成服务之前的订单才能退款";
                                    result.Meta = Meta;
                                    return result;

                                }
                                // A non-paid order may not already carry an untreated application.
                                // This branch starts a new refund rather than approving a pending
                                // one.
                                orderRefundApplilcationForm = order.Refunds?.FirstOrDefault(x =>
                                        !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Untreated);

                                if (orderRefundApplilcationForm != null)
                                {
                                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                                    Meta.ErrorMsg = "订单有退款在审核中，等待商家完成审核";
                                    result.Meta = Meta;
                                    return result;

                                }
                                // wxPayAmount caps the refund at the FactPrice of the finished
                                // WeChat payments. dd collects one refund entry per such payment,
                                // taken newest first, carrying its cash number with null turned
                                // into an empty string.
                                decimal wxPayAmount = 0;
                                var dd = new List<RefundCollection>();
                                decimal payamount = refundamount;
                                if (order.PaymentRecord != null && order.PaymentRecord.Payments.Count > 0)
                                {
                                    // wxPayAmount sums the FactPrice of the finished WeChat payments.
                                    // One RefundCollection is built per finished WeChat payment,
                                    // with a 32-character hex refund number taken from a new Guid.
                                    order.PaymentRecord.Payments.OrderByDescending(x => x.CreateTime).ToList().ForEach(x =>
                                    {
                                        if (x.Startus == PaymentStatusEnum.Finish)
                                        {
                                            if (x.PaymentMode == PaymentModeEnum.WeChat)
                                            {
                                                wxPayAmount += x.FactPrice;
                                                dd.Add(new RefundCollection()
                                                {
                                                    OutTradeNO = x.CashNumber ?? "",
                                                    OutRefundNo = Guid.NewGuid().ToString().Replace("-", ""),
                                                    WPayModel = x.WPayModel
                                                });

                                            }
                                        }
                                    });
                                }
                                // When the order has no payment record or no finished WeChat
                                // payment, wxPayAmount stays 0, so every positive amount is
                                // refused here.
                                if (refundamount > wxPayAmount)
                                {
                                    Meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                                    Meta.ErrorMsg = "退款金额不正确";
                                    result.Meta = Meta;
                                    return result;
                                }
                                // The approved amount is passed twice, together with the collected
                                // entries and the MerchantForceRefund reason. The order
                                // processor's ActionResult decides whether the audit step runs.
                                refundResult =
                                    orderProcessor.MerchantWxRefund(order, merchant.User, refundamount, refundamount, dd,
                                        0, CancelOrderEnum.MerchantForceRefund, "商家发起退款", false);
                                if (refundResult.IsSuccess)
                                {
                                    // After a successful refund, the untreated application for
                                    // this order is read back together with its refund entries and
                                    // the order's payments and pay details. That record is what
                                    // the audit step passes below.
                                    orderRefundApplilcationForm = orderRefundApplilcationFormsRepository.All
                                        .Include(x => x.RefundDataCollections)
                                        .Include(x => x.Order).Include(x => x.Order.PaymentRecord)

                                        .Include(x => x.Order.PaymentRecord.Payments)
                                        .Include(x => x.Order.OrderPayDetails)
                                        .FirstOrDefault(x => !x.IsDelete && x.Order.Id == order.Id && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Untreated);
                                }

                                #endregion

                            }
                            // Both branches meet here. Whatever application they produced goes to
                            // the audit processor with a note that carries the approved amount.
                            if (refundResult.IsSuccess)
                            {
                                refundResult = auditProcessor.PassForMerchantWx(merchant.User, orderRefundApplilcationForm,
                                string.Format("商家同意退款，退款金额为：{0}", refundamount));
                                if (refundResult.IsSuccess)
                                {
                                    // Commit happens only after the refund step and the audit both
                                    // succeed. Every earlier return inside this block leaves the
                                    // transaction without a commit.
                                    transaction.Commit();
                                    Meta.ErrorCode = ((int)ErrorCode.Success).ToString();
                                    Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
                                    // The job is queued after the commit, with the application id
                                    // as text, so it is only queued for an approval that has been
                                    // saved.
                                    HangfireBackgroundJobManager.Instance.Enqueue<WebApiCommon.Jobs.PaymentRefundJob, WebApiCommon.Jobs.PaymentRefundJobArgs>(new WebApiCommon.Jobs.PaymentRefundJobArgs()
                                    {
                                        OrderRefundId = orderRefundApplilcationForm.ApplicationFormsId.ToString()
                                    });
                                }
                            }
                            if (!refundResult.IsSuccess)
                            {
                                // A failed refund or audit copies its own error code and message
                                // into Meta. No exception was thrown, so sqlTimeOutErr stays false
                                // and the loop ends after this attempt.
                                Meta.ErrorCode = ((int)refundResult.ErrorCode).ToString();
                                Meta.ErrorMsg = refundResult.Message;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception inside the transaction rolls it back and marks the
                            // attempt for a retry. Meta keeps UnknownError unless a later pass
                            // overwrites it, as a committed pass does with Success.
                            sqlTimeOutErr = true;
                            // RollBack is called before logging, so a failure while logging cannot
                            // leave the transaction open.
                            transaction.RollBack();

                            LoggerHelper.Error(ex.Message + "--->重试", ex);
                            Meta.ErrorCode = ((int)ErrorCode.UnknownError).ToString();
                            Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UnknownError);

                        }

                    }

                    // One info line is logged per attempt, carrying the attempt number, whether
                    // the attempt succeeded, failed or threw.
                    LoggerHelper.Info($"{MethodBase.GetCurrentMethod().Name}执行第{initCount}次");

                } while (initCount <= 5 && sqlTimeOutErr);
            }
            catch (Exception ex)
            {
                // This catch handles errors outside the retry loop, such as a bad version header,
                // a cache failure or an exception thrown from RollBack, and reports them as
                // UnknownError.
                LoggerHelper.Error(ex.Message, ex);
                Meta.ErrorCode = ((int)ErrorCode.UnknownError).ToString();
                Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UnknownError);
            }

            // This single exit covers success, a business error, and retries that ran out while
            // still throwing; in the last case Meta still holds UnknownError.
            result.Meta = Meta;
            return result;
        }
    }
}
