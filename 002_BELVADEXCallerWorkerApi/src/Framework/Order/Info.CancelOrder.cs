/*
 * Cancels a service order for the user named by a token and, for some orders, puts the order back
 * into the grab pool and queues a push to workers. After checking the token, it opens a
 * transaction on a unit of work from the Ninject kernel. It loads the user and the order, and
 * passes the same unit of work to ServiceOrderProcessor so the cancellation joins that
 * transaction. Results go into the caller's Meta rather than being returned. A failed cancellation
 * returns without committing, and any exception is logged by its message and rethrown.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using Ninject.Parameters;
using ProcessorTaolifeSync;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using WebApiCommon;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
using WebApiCommon.Jobs;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        /// <summary>
        /// 取消订单
        /// </summary>
        public void CancelOrderEx(dynamic obj, ref Meta meta)
        {
            // VerifyToken also gets meta by ref and may write to it; when it returns null, the
            // token error below replaces whatever it wrote.
            IToken token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);

            if (token == null)
            {
                meta.ErrorCode = ErrorCode.TokenInvalid.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenInvalid);
                return;
            }
            try
            {
                var iUnitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
                using (var transaction = iUnitOfWork.BeginTransaction())
                {
                    #region 取消订单
                    // This constructor argument hands the unit of work to the processor resolved
                    // below, so CancelEx and TurnIntoScrambleOrder run under the transaction
                    // opened above.
                    var unitOfWork = new ConstructorArgument("unitOfWork", iUnitOfWork);
                    // A malformed id makes new Guid throw FormatException, and a missing OrderId
                    // throws at ToString; either one lands in the catch, is logged and is
                    // rethrown.
                    Guid orderId = new Guid(obj.OrderId.ToString());
                    User user = Ioc.Kernel.Get<IUserRepository>().First(t => t.UserId == token.UserId);
                    // ServiceType is loaded eagerly because its ServiceConfigurations are read
                    // after the cancel; LINQ First throws when no order has this id.
                    ServiceOrder order = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(r => r.ServiceType).First(t => t.Id == orderId);
                    #region 客户退单
                    var proess = Ioc.Kernel.Get<ServiceOrderProcessor>(unitOfWork);
                    var result = proess.CancelEx(order, user);
                    if (result.IsSuccess)
                    {

                        //定价、协商定价的订单检查是否被工人抢单，如被抢则转为抢单订单重新发布
                        bool takenByWorker = false;
                        // Only the first configuration of the service type decides. A fixed price
                        // type sets the flag; otherwise the flag is set only when the order has no
                        // total price. For example, a non-fixed order with TotalPrice 120 is
                        // cancelled but not re-published.
                        var c = order.ServiceType.ServiceConfigurations.FirstOrDefault();
                        if (c?.PriceType == (int)ServicePriceTypeEnum.FixedPrice)
                        {
                            takenByWorker = true;
                        }
                        else if (!order.TotalPrice.HasValue)
                        {
                            takenByWorker = true;
                        }
                        if (takenByWorker)
                        {
                            var processResult = proess.TurnIntoScrambleOrder(order);
                            if (processResult.IsSuccess)
                            {
                                if (result.IsSuccess)
                                {
                                    // The scramble repository is resolved without the unit-of-work
                                    // argument, and its result replaces the cancel result.
                                    // Failures in TurnIntoScrambleOrder or AddOrder write nothing
                                    // to meta, so the method still reports success.
                                    result = Ioc.Kernel.Get<IScrambleOrderRepository>().AddOrder(order);
                                    if (result.IsSuccess)
                                    {
                                        DomainModel.Aggregate.Worker worker =
                                            Ioc.Kernel.Get<IWorkerRepository>().First(r => r.UserId == token.UserId);
                                        if (worker != null)
                                        {
                                            //Push Message


                                            string record = string.Format("工人【{0}】在“{1}”将订单号为【{2}】的订单转为抢单~",
                                            worker.Name,
                                                                        order.CreateTime,
                                                                        order.OrderCode
                                                                        );
                                            order.OperatingRecords.Add(new DomainModel.Aggregate.OperatingRecordAggregate.OperatingRecord(worker.User, worker.Name, record, OrderOperatingEnum.InitiateTurnIntoScrambleOrder));

                                            PushToWorkersJobArgs pushToWorkersJobArgs = new PushToWorkersJobArgs()
                                            {
                                                OrderId = order?.Id
                                            };
                                            // The job is enqueued before Commit, so it may run
                                            // before the transaction commits, and it stays queued
                                            // if Commit throws.
                                            HangfireBackgroundJobManager.Instance.Enqueue<PushToWorkersJob, PushToWorkersJobArgs>(pushToWorkersJobArgs);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The cancel result's code and message go to meta, and the return skips
                        // Commit, leaving the transaction uncommitted when the using block
                        // disposes it.
                        meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                        meta.ErrorMsg = result.Message;
                        return;
                    }
                    #endregion
                    meta.ErrorCode = ErrorCode.ProcessSuccessed.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ProcessSuccessed);

                    transaction.Commit();
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the bare throw keeps the original stack
                // trace for the caller.
                BELVADEX.Caller.WorkerApi.Common.Wxpay.lib.Log.Error("客户调用OrderApi取消订单", ex.Message);
                throw;
            }
        }
    }
}
