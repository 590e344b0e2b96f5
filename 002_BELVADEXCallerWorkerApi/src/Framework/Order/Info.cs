/*
 * Handles a service provider's request to accept an order. Each method verifies the caller's
 * token, loads the order assigned to that caller, and passes it to ServiceOrderProcessor. The
 * result is reported through the ref Meta as a numeric error code and a message. AcceptOrderEx
 * also checks the worker record and queues background jobs after acceptance. For a 淘生活 order it
 * additionally pushes status changes to that platform.
 */
using System;
using BELVADEX.Caller.WorkerApi.Framework;
using WebApiCommon;
using DomainModel.Repository;
using DomainModel.Common;
using System.Linq;
using DomainModel.Aggregate;
using DomainModel.Service;
using DomainModel.Aggregate.OrderAggregate;
using BELVADEX.Caller.Data;
using System.Web;
using DomainModel.Enum;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.OperatingRecordAggregate;
using DomainModel.Aggregate.CouponAggregate;
using DomainModel.Aggregate.EvaluationAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using System.Data.Entity;
using BELVADEX.Caller.Framework.BasicEnum;
using ProcessorTaolifeSync;
using Hangfire.Server;
using WebApiCommon.Jobs;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Log;
using static WebApiCommon.Jobs.ThirdPaWorkerReceiptOrderJob;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.DI;
using Ninject;
namespace BELVADEX.Caller.WorkerApi.Framework.Order {
public partial class Info
    {
        const string CACHE_KEY_ORDER_FINISH = "CACHE_KEY_ORDER_FINISH.{0}.{1}";
        const string CACHE_KEY_FINISHUSER = "CACHE_KEY_FINISHUSER.{0}";
        public void AcceptOrder(dynamic obj, ref Meta meta)
        {
            // When VerifyToken returns null, the meta it may have filled is overwritten below with
            // 参数错误. AcceptOrderEx instead keeps the meta that VerifyToken set.
            IToken token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
            if (token == null)
            {
                meta.ErrorCode = ErrorCode.参数错误.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.参数错误.GetDescriptionFromEnumValue();
                return;
            }
            // Guid.Parse throws on text that is not a GUID, so a malformed OrderId becomes an
            // exception rather than an error code.
            var orderId = Guid.Parse(((object)obj.OrderId).ToString());
            var user = Ioc.Kernel.Get<IUserRepository>().First(t => t.UserId == token.UserId);
            // The order must be both this id and assigned to the caller's user id; an existing
            // order belonging to another provider is reported as 订单不存在.
            ServiceOrder newOrder = Ioc.Kernel.Get<IServiceOrderRepository>().First(t => t.Id == orderId && t.ServiceProviderId == token.UserId);
            if (newOrder == null)
            {
                meta.ErrorCode = ErrorCode.订单不存在.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.订单不存在.GetDescriptionFromEnumValue();
                return;
            }

            ActionResult result = Ioc.Kernel.Get<ServiceOrderProcessor>().Accept(newOrder, user);
            if (result.IsSuccess)
            {
                // GetHashCode on an int-based enum returns its numeric value, so ErrorCode carries
                // that number as text.
                meta.ErrorCode = ErrorCode.操作成功.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.操作成功.GetDescriptionFromEnumValue();
            }
            else
            {
                // Failures pass on the processor's own code and message unchanged.
                meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                meta.ErrorMsg = result.Message;
            }
        }
        public void AcceptOrderEx(dynamic obj, ref Meta meta)
        {

            string token = obj.Token?.ToString();
            string orderId = obj.OrderId?.ToString();
            // The empty token is rejected here before verification is attempted.
            if (string.IsNullOrWhiteSpace(token))
            {
                meta.ErrorCode = ErrorCode.参数错误.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.参数错误.GetDescriptionFromEnumValue();
                return;
            }
            var uToken = new Helper().VerifyToken(token, ref meta);
            if (uToken == null)
            {
                // meta is left as VerifyToken set it.
                return;
            }
            if (string.IsNullOrWhiteSpace(orderId))
            {
                meta.ErrorCode = ErrorCode.参数为空.GetHashCode().ToString();
                // Unlike the other branches, this message is built in place and names the missing
                // field.
                meta.ErrorMsg = string.Format("{0}不能为空", "OrderId");
                return;
            }
            var id = Guid.Parse(orderId);

            // Only a non-deleted worker linked to the token's user can accept.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().All
                .FirstOrDefault(x => !x.IsDelete && x.UserId == uToken.UserId);
            if (worker == null)
            {
                meta.ErrorCode = ErrorCode.工人不存在.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.工人不存在.GetDescriptionFromEnumValue();
                return;
            }
            // A worker whose AllowAcceptOrder is false is refused before the order is loaded.
            if (worker.AllowAcceptOrder == false)
            {
                meta.ErrorCode = ErrorCode.工人处于1小时限单状态.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.工人处于1小时限单状态.GetDescriptionFromEnumValue();
                return;
            }


            // The Include calls eager-load the order's related data in the same query for
            // AcceptEx. The filter limits the result to orders whose provider is this worker and
            // whose provider type is Worker.
            var order = Ioc.Kernel.Get<IServiceOrderRepository>().All
                            .Include(o => o.Agent)
                            .Include(o => o.Client)
                            .Include(o => o.Coupon)
                            .Include(o => o.Evaluation)
                            .Include(o => o.PaymentRecord)
                            .Include(o => o.Refunds)
                            .Include(o => o.Notes)
                            .Include(o => o.ServiceType)
                            .Include(o => o.Pictures)
                            .Include(o => o.OperatingRecords)
                            .Where(x => x.ServiceProviderId == worker.UserId
                                        && x.ServiceProviderType == UserTypeEnum.Worker)
                            .FirstOrDefault(x => x.Id == id);
            if (order == null)
            {
                meta.ErrorCode = ErrorCode.订单不存在.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.订单不存在.GetDescriptionFromEnumValue();
                return;
            }

            ActionResult result = Ioc.Kernel.Get<ServiceOrderProcessor>().AcceptEx(order, worker);
            if (result.IsSuccess)
            {
                AcceptOrderNotifyJobArgs args = new AcceptOrderNotifyJobArgs()
                {
                    OrderId = order.Id
                };
                // The notify job is queued as soon as AcceptEx succeeds, before the 淘生活 check
                // below.
                HangfireBackgroundJobManager.Instance.Enqueue<AcceptOrderNotifyJob, AcceptOrderNotifyJobArgs>(args);

                #region  加淘宝订单轮询判断
                // The match compares the 淘生活 order id as text with the local OrderCode. A later
                // error return in this block therefore only changes meta; acceptance and the
                // queued job stay in place.
                TaolifeOrder taoOrder = Ioc.Kernel.Get<ITaolifeOrderRepository>().First(r => r.taobao_order_id.ToString() == order.OrderCode);
                if (taoOrder != null)
                {
                    if (order.Source == OrderFromEnum.淘生活)
                    {
                        ServerInfo serverinfo = new ServerInfo()
                        {
                            serverName = worker.Name,
                            serverPhone = worker.PhoneNumber
                        };

                        // Status pushes happen only while order_action_type is below 3.
                        if (taoOrder.order_action_type < 3)
                        {
                            // The status 4 call runs only if the status 3 call reported no error,
                            // and only it carries the worker's name and phone. Either error
                            // produces 淘生活订单状态错误 with a fixed mismatch message.
                            bool resOff = timer.IsChangeTaolifeStatusError(3, System.Convert.ToInt64(order.OrderCode), null);

                            bool resUp = !resOff && timer.IsChangeTaolifeStatusError(4, System.Convert.ToInt64(order.OrderCode), serverinfo);
                            if (resOff || resUp)
                            {
                                meta.ErrorCode = ErrorCode.淘生活订单状态错误.GetHashCode().ToString();
                                meta.ErrorMsg = "淘生活订单与系统订单状态不一致";
                                return;
                            }
                        }
                    }
                }
                #endregion

                #region 接单成功推送给第三方平台的接单状态。
                // Each of the four 第三方平台 sources gets a receipt job; other sources skip this step.
                if (order.Source == OrderFromEnum.第三方平台3 || order.Source == OrderFromEnum.第三方平台4 || order.Source == OrderFromEnum.第三方平台2 || order.Source == OrderFromEnum.第三方平台1)
                {
                    // The order id is sent as an upper-case GUID string, and the worker id is
                    // turned into a string by concatenating it with "".
                    var job = new ThirdPaWorkerReceiptOrderJobArgs()
                    {
                        orderId = id.ToString().ToUpper(),
                        workerId = worker.Id + "",
                        workerName = worker.Name,
                        workerPhone = worker.PhoneNumber
                    };

                    HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaWorkerReceiptOrderJob, ThirdPaWorkerReceiptOrderJobArgs>(job);
                }

                #endregion
                // Success is reported only after every step above has either passed or been
                // skipped.
                meta.ErrorCode = ErrorCode.操作成功.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.操作成功.GetDescriptionFromEnumValue();
            }
            else
            {
                meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                meta.ErrorMsg = result.Message;
            }
        }
    }
}
