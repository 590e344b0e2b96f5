/*
 * Lets a worker set a new total price on a service order, then re-applies activities and tells the
 * customer by SMS. The method checks the token, the order id and the deposit floor. It then asks
 * the order whether its price may change, and only after that calls
 * ServiceOrderProcessor.EditTotalPrice. Outcomes are written to the caller's Meta through nested
 * if/else branches instead of early returns, and no transaction is opened here. For four Taobao
 * mall sources, it also queues a background job that reports the new quoted price.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries;
using System;
using System.Collections.Concurrent;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using WebApiCommon.Jobs;
using WebApiCommon.MethodExtension;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        /// <summary>
        /// 修改价格
        /// </summary>
        public void ChangePrice(dynamic obj,ref Meta meta)
        {
            Helper helper = new Helper();
            // VerifyToken may write to meta by ref; when it returns null, that output is replaced
            // by the token error.
            IToken token = helper.VerifyToken(obj.Token?.ToString(), ref meta);
            if (token == null)
            {
                meta.ErrorCode = ErrorCode.TokenInvalid.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.TokenInvalid.GetDescriptionFromEnumValue();
            }
            else
            {
                string orderIdstr = obj.OrderId?.ToString();
                // Null, empty and whitespace-only ids are all rejected with the invalid-parameter
                // code.
                if (string.IsNullOrWhiteSpace(orderIdstr))
                {
                    meta.ErrorCode = ErrorCode.InvalidPram.GetHashCode().ToString();
                    meta.ErrorMsg = "没有指定订单";
                }
                else
                {
                    var newPriceStr = obj.NewPrice?.ToString();
                    // decimal.Parse uses the current culture and throws on a missing or
                    // non-numeric NewPrice; nothing in this method catches it, so the exception
                    // reaches the caller.
                    decimal newPrice = decimal.Parse(newPriceStr);
                    // FirstOrDefault may yield null, and that user is passed on to EditTotalPrice
                    // as is.
                    var user = DI.Ioc.Kernel.Get<IUserRepository>().All.FirstOrDefault(t => t.UserId == token.UserId);
                    Guid orderId = new Guid(orderIdstr);
                    // First throws InvalidOperationException when no order has this id. Client and
                    // ServiceType are loaded because the activity lookup and the SMS text read
                    // them.
                    var order = DI.Ioc.Kernel.Get<IServiceOrderRepository>().All
                                        .Include(r => r.Client).Include(r => r.ServiceType).First(t => t.Id == orderId);
                    // The deposit is a floor: with a deposit of 50, a new price of 40 is refused
                    // and 50 is accepted. Orders with no deposit skip this check.
                    if (order.DepositAmount != null && newPrice < order.DepositAmount.Value)
                    {
                        meta.ErrorCode = ErrorCode.InvalidPram.GetHashCode().ToString();
                        meta.ErrorMsg = string.Format("新价格不能少于订金金额{0}元", order.DepositAmount.Value.ToAppDisplay());
                    }
                    else
                    {
                        // The order itself decides whether a worker may change its price, and its
                        // error code and message are passed through unchanged.
                        var actionResult = order.CanWorkerChangePrice();
                        if (!actionResult.IsSuccess)
                        {
                            meta.ErrorCode = actionResult.ErrorCode.GetHashCode().ToString();
                            meta.ErrorMsg = actionResult.Message;
                        }
                        else
                        {

                            var editResult = DI.Ioc.Kernel.Get<DomainModel.Service.ServiceOrderProcessor>().EditTotalPrice(order, newPrice, user);
                            if (editResult.IsSuccess)
                            {
                                // Activities are fetched and reset only after a successful price
                                // edit, so they are worked out against the order as just edited.
                                var items = DI.Ioc.Kernel.Get<IActivityNgProcessor>().GetAvailableActivityNgForClients(order.Client, order.ServiceType.Id, order);
                                DI.Ioc.Kernel.Get<IActivityNgProcessor>().ResetActivityNg(order, items);
                                if (order.Source == OrderFromEnum.JingDongZhiFu
                                    || order.Source == OrderFromEnum.TaoBaoZhiFu)
                                {
                                    //京东订单发短信，内容不同。
                                    var totalPrice = order.TotalPrice.Value;
                                    // The deposit is subtracted only when it is marked paid off. A
                                    // total of 200 with a paid deposit of 50 leaves 150 to pay; an
                                    // unpaid or absent flag leaves 200.
                                    var depositAmount = order.DepositIsPayOff.HasValue && order.DepositIsPayOff.Value ? order.DepositAmount.Value : decimal.Zero;
                                    var waitingPrice = totalPrice - depositAmount;
                                    ShortUrl shortURL = WebApiCommon.OrderHelper.CreateShortUrlObj(order, LinkTypeEnum.JDShortUrl, ref meta);
                                    // The SMS is sent only if CreateShortUrlObj left the success
                                    // code in meta; if it did not, the success code set further
                                    // down still overwrites meta.
                                    if (meta.ErrorCode == ErrorCode.Success.GetHashCode().ToString())
                                    {
                                        //最新的安全链接
                                        SMS.Instance.SendSMS(order.PhoneNumber, string.Format("您预约{0}的{1}服务费用为{2}元，待支付{3}元，安全支付链接：{4}，请及时支付剩余费用", string.Format("{0:MM月dd日HH:mm}", order.ServiceStartAt), order.ServiceType.Name, order.TotalPrice, waitingPrice, shortURL.Url));
                                    }
                                }
                                else
                                {
                                    // The template key is setorderprice while the order has no
                                    // final price and confirmorderprice once it has one; the text
                                    // is filled with the start time, the service name and the
                                    // total price.
                                    SMS.Instance.SendSMS(order.PhoneNumber, string.Format(MessageHelper.GetMessageContent(order.FinalPrice == null?"setorderprice":"confirmorderprice","content"), string.Format("{0:MM月dd日HH:mm}", order.ServiceStartAt), order.ServiceType.Name, order.TotalPrice));
                                }
                                
                                if (order.Source == OrderFromEnum.TaoBaoMall1
                                    || order.Source == OrderFromEnum.TaoBaoMall2
                                    || order.Source == OrderFromEnum.TaoBaoMall4
                                    || order.Source == OrderFromEnum.TaoBaoMall3)
                                {
                                    // The job gets the upper-cased order id and the new price cast
                                    // to int, which drops the fraction, so 199.99 becomes 199.
                                    HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaUpdateOrderQuotedPriceJob, ThirdPaUpdateOrderQuotedPriceJob.ThirdPaUpdateOrderQuotedPriceJobArgs>(new ThirdPaUpdateOrderQuotedPriceJob.ThirdPaUpdateOrderQuotedPriceJobArgs()
                                        {
                                            orderId = order.Id.ToString().ToUpper(),
                                            price = (int)newPrice,
                                            nums = 0
                                        });
                                }
                                // Reached after any successful edit, whether or not an SMS was
                                // sent or a job was queued.
                                meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
                                meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
                            }
                            else
                            {
                                meta.ErrorCode = editResult.ErrorCode.GetHashCode().ToString();
                                meta.ErrorMsg = editResult.Message;
                            }
                        }
                    }
                }
            }
        }
    }
}
