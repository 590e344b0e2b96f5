/*
 * Handles a logged-in worker's or merchant's request to take a service order. The public IWantU
 * overloads check the token and order id, then hand a lock model to RedisHelper.OverlappingWork,
 * which runs one of the two private callbacks under a 2-second lock keyed by the order id and
 * passes back its Meta; a null result becomes SERVICE_ERROR. LockIWantUWorker loads the worker and
 * the order, rejects orders that are canceled, have a pending refund or are too far along, then
 * either grabs through ScrambleOrderProcessor (workers without a merchant) or assigns through
 * ServiceOrderProcessor (merchant workers), and enqueues Hangfire notification jobs.
 * LockIWantUMerchant runs the same checks for a merchant inside a unit-of-work transaction,
 * commits before enqueuing jobs and rolls back on any exception. For orders that match a Taolife
 * order, both paths call Timer.IsChangeTaolifeStatusError with 3 and then 4 and report a mismatch
 * as DATA_ERROR.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using DomainModel.Service.ScrambleService;
using Ninject;
using Ninject.Parameters;
using ProcessorTaolifeSync;
using WebApiCommon;
using WebApiCommon.Jobs;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Order;
using BELVADEX.Caller.WorkerApi.Models.Scramble;
using LoggerHelper = WebApiCommon.LoggerHelper;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
namespace BELVADEX.Caller.WorkerApi.Framework.Scramble
{
    public class ScrambleOrder
    {
       /// <summary>
       /// Lock key template filled with the order id only, e.g. "I_WANT_YOU_LOCK_KEY_" followed by
       /// the order id, so worker and merchant requests for the same order share one lock whatever
       /// user sends them.
       /// </summary>
       static readonly string _iwantuLockKey = "I_WANT_YOU_LOCK_KEY_{0}";

        /// <summary>
        /// Async overload with no await, so it runs to completion synchronously; it always takes
        /// the merchant path and leaves RewardId unset in the lock model. Unlike the other overload
        /// it rejects a blank token before calling VerifyToken.
        /// </summary>
        public async Task<Meta> IWantU(string token,string orderId)
        {
       
            if (string.IsNullOrWhiteSpace(token))
            {
                return new Meta { ErrorCode = ((int)ErrorCode.ACCESS_TOKEN_IS_EMPTY).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ACCESS_TOKEN_IS_EMPTY) };
            }
             var meta = new Meta();

            // VerifyToken writes its error into meta through ref; a null result means the token
            // failed, and that filled meta is returned as is.
            var validateTokenResult =new Helper().VerifyToken(token, ref meta);
            if (validateTokenResult == null)
            {
                return meta;
            }
            // The order id is checked only after the token, so a request with both a bad token and
            // a blank order id reports the token error.
            if (string.IsNullOrWhiteSpace(orderId))
            {
                return new Meta { ErrorCode = ((int)ErrorCode.ERROR_INT_PAEMTER).ToString(), ErrorMsg = $"{"orderId"}不能为空" };
            }

            var lockModel = new LockIWantYouMerchantModel
            {
             UserId = validateTokenResult.UserId,
             OrderId = orderId
            };
            //有接单师傅进来，进来会有2秒的限制，如果一秒里面进来两个相同的接单请求，将先进来的记录下来，将后进来的提示弹走
            var workerResult = RedisHelper.OverlappingWork(string.Format(_iwantuLockKey,orderId), TimeSpan.FromSeconds(2), LockIWantUMerchant, lockModel);
            // A null from OverlappingWork falls through to the SERVICE_ERROR result below; a
            // non-null Meta is returned whether it reports success or failure.
            if (workerResult != null)
            {
                return workerResult;
            }
          
           return new Meta { ErrorCode = ((int)ErrorCode.SERVICE_ERROR).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SERVICE_ERROR) }; 
        }


        /// <summary>
        /// Synchronous overload used for both roles: isMerchant picks LockIWantUMerchant or
        /// LockIWantUWorker, and both pass the rewardId on. There is no blank check on token or
        /// orderId here; a blank orderId is caught later by Guid.TryParse inside the callback.
        /// </summary>
        public Meta IWantU(string token,string orderId,string rewardId,bool isMerchant=false) {
            
            var  meta = new Meta();
            
            var  validateTokenResult = new Helper().VerifyToken(token, ref meta);
            
            if (validateTokenResult == null)
            {
                return meta;
            }

            if (isMerchant)
            {
                var lockModel = new LockIWantYouMerchantModel
                    {
                        UserId = validateTokenResult.UserId,
                        OrderId = orderId,
                        RewardId = rewardId
                    };
                //有接单师傅进来，进来会有2秒的限制，如果一秒里面进来两个相同的接单请求，将先进来的记录下来，将后进来的提示弹走
                var merchantResult = RedisHelper.OverlappingWork(string.Format(_iwantuLockKey, orderId),
                    TimeSpan.FromSeconds(2), LockIWantUMerchant, lockModel);
                if (merchantResult != null)
                {
                    return merchantResult;
                }
            }
            else
            {
                var lockModel = new LockIWantYouWorkerModel
                {
                    UserId = validateTokenResult.UserId,
                    OrderId = orderId,
                    RewardId = rewardId
                };
                //有接单师傅进来，进来会有2秒的限制，如果一秒里面进来两个相同的接单请求，将先进来的记录下来，将后进来的提示弹走
                var workerResult = RedisHelper.OverlappingWork(string.Format(_iwantuLockKey, orderId),
                    TimeSpan.FromSeconds(2), LockIWantUWorker, lockModel);
                if (workerResult != null)
                {
                    return workerResult;
                }      
            }
         

            return new Meta {ErrorCode = ((int) ErrorCode.SERVICE_ERROR).ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SERVICE_ERROR)};
           
        }


        /// <summary>
        /// Runs under the per-order lock. The order of checks sets which error is reported: worker
        /// lookup, order id format, order lookup, worker permission, canceled status, pending
        /// refund, then the branch on whether the worker belongs to a merchant.
        /// </summary>
        private Meta LockIWantUWorker(LockIWantYouWorkerModel lockModel)
        {
            // Only an enabled, verified, not deleted worker for this user qualifies; no match
            // yields WORKER_NO_EXIST before the order id is even parsed.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(x => x.UserId == lockModel.UserId && x.IsEnable  && x.Status == WorkerStatus.Verified && x.IsDelete==false);

            if (worker == null)
            {
                return new Meta {ErrorCode = ((int) ErrorCode.WORKER_NO_EXIST).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WORKER_NO_EXIST)};
            }

            Guid oid;
            // An order id that is not a Guid, including an empty one, returns ERROR_INT_PAEMTER.
            if (!Guid.TryParse(lockModel.OrderId, out oid))
            {
                return new Meta { ErrorCode = ((int)ErrorCode.ERROR_INT_PAEMTER).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ERROR_INT_PAEMTER) };
            }


            // ServiceType and Refunds are loaded eagerly so that the refund check below and the
            // processors can read them from this one query.
            var order = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(r => r.ServiceType).Include(r=>r.Refunds).FirstOrDefault(r => r.Id == oid);

            if (order == null)
            {
                return new Meta { ErrorCode = ((int)ErrorCode.NO_ORDER_ACCESS).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NO_ORDER_ACCESS) };
            }

            //师傅的限制
            if (!worker.AllowAcceptOrder)
            {
                return new Meta{
                    ErrorCode = ((int)ErrorCode.WORKER_FORBIDEN_ACCEPT_ORDER).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WORKER_FORBIDEN_ACCEPT_ORDER)        
                };
            }

            //订单已经取消
            if (order.Status == OrderStatusEnum.Canceled)
            {
                return new Meta
                {
                    ErrorCode = ((int) ErrorCode.ORDER_ALREADY_CANCELD).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_ALREADY_CANCELD)   
                };
            }
            // A refund application still in Wait state blocks the order the same way a
            // cancellation does and reports ORDER_ALREADY_CANCELD.
            if (order.Refunds != null && order.Refunds.Any(r=>r.ApplicationFormsStatus==ApplicationFormsStatusEnum.Wait))
            {
                return new Meta
                {
                    ErrorCode = ((int)ErrorCode.ORDER_ALREADY_CANCELD).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_ALREADY_CANCELD)
                };
            }

            //非商家师傅
            if (!worker.MerchantId.HasValue)
            {
                // Compares the enums' underlying integer values, since GetHashCode on an
                // int-backed enum returns that value. A worker without a merchant may take the
                // order only while its status is at most AssignWorker.
                if (order.Status.GetHashCode() > OrderStatusEnum.AssignWorker.GetHashCode())
                {
                    return new Meta
                    {
                        ErrorCode = ((int) ErrorCode.ORDER_HAS_SCRAMBLED).ToString(),
                        ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_HAS_SCRAMBLED)
                    };
                }
                

                // IWANTYOU returns whether the grab succeeded and writes the failure reason into
                // code through ref; code starts as SERVICE_ERROR for the case where the processor
                // leaves it unchanged.
                var sop = Ioc.Kernel.Get<ScrambleOrderProcessor>();
                var grabbed = false;
                var code = ErrorCode.SERVICE_ERROR;

                grabbed = sop.IWANTYOU(order, worker,lockModel.RewardId, ref code);

                if (!grabbed)
                {
                    return new Meta
                    {
                        ErrorCode = code.GetHashCode().ToString(),
                        ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(code)
                    };
                }


                // Enqueued at once with no delay, and only after a successful grab.
                HangfireBackgroundJobManager.Instance.Enqueue<AcceptOrderNotifyJob, AcceptOrderNotifyJobArgs>(new AcceptOrderNotifyJobArgs { OrderId = oid });
                // Meituan (all three order kinds) and Taobao Life orders also get a receipt job
                // carrying the upper-cased order Guid string and the worker's id, name and phone.
                if (order.Source == MeiTuanOrder.SERVICE_SOURCE || order.Source == MeiTuanV2Order.SERVICE_SOURCE || order.Source == MeiTuanMaintenanceOrder.SERVICE_SOURCE || order.Source == ServiceSourceEnum.TaobaoLife)
                {
                    HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaWorkerReceiptOrderJob, ThirdPaWorkerReceiptOrderJob.ThirdPaWorkerReceiptOrderJobArgs>(new ThirdPaWorkerReceiptOrderJob.ThirdPaWorkerReceiptOrderJobArgs
                    {
                        orderId = order.Id.ToString().ToUpper(),
                        workerId = $"{worker.Id}",
                        workerName = worker.Name,
                        workerPhone = worker.PhoneNumber
                    });
                }

                // 淘生活订单处理]

               

                var taolifeOrder =
                    Ioc.Kernel.Get<ITaolifeOrderRepository>().First(r => r.taobao_order_id.ToString() == order.OrderCode);
                // Looked up for every grabbed order by comparing taobao_order_id as a string with
                // OrderCode; no match means the order is not a Taolife order and the request
                // succeeds here.
                if (taolifeOrder == null)
                {
                    return new Meta
                    {
                        ErrorCode = ((int)ErrorCode.SUCCESS).ToString(),
                        ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS)
                    };
                }

                // The worker's name and phone are passed to the second Taolife status change as
                // server details.
                var serverInfo = new ProcessorTaolifeSync.ServerInfo()
                {
                    serverName = worker.Name,
                    serverPhone = worker.PhoneNumber
                };

                var t = new Timer();
                // Status change 3 is tried first and status change 4 only if 3 reports no error; a
                // true from either stops with DATA_ERROR and a fixed message.
                if (t.IsChangeTaolifeStatusError(3, taolifeOrder.taobao_order_id))
                {
                    return new Meta
                    {
                        ErrorCode = ((int)ErrorCode.DATA_ERROR).ToString(),
                        ErrorMsg = "淘生活订单与系统订单状态不一致"
                    };
                }

                if (t.IsChangeTaolifeStatusError(4, taolifeOrder.taobao_order_id, serverInfo))
                {
                    return new Meta
                    {
                        ErrorCode = ((int)ErrorCode.DATA_ERROR).ToString(),
                        ErrorMsg = "淘生活订单与系统订单状态不一致"
                    };
                }
            }
            else
            {
                // Merchant workers are handled separately: an order that already has an assigned
                // worker is refused with the ERROR_INT_PAEMTER code and a literal message.
                if (order.AssignedToWorker.HasValue)
                {
                    return new Meta
                    {
                        ErrorCode = ((int)ErrorCode.ERROR_INT_PAEMTER).ToString(),
                        ErrorMsg = "订单已经被抢"
                    };
                }

                // Merchant workers have a lower status cap than independent workers: the order's
                // status may be at most Confirmed.
                if (order.Status.GetHashCode() > OrderStatusEnum.Confirmed.GetHashCode())
                {
                    return new Meta
                    {
                        ErrorCode = ((int)ErrorCode.ORDER_HAS_SCRAMBLED).ToString(),
                        ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_HAS_SCRAMBLED)
                    };
                }

                var so = Ioc.Kernel.Get<ServiceOrderProcessor>();

                // The worker's own User is passed as the operating user for the assignment.
                var result = so.MerchantAssignWorker(order, worker, worker.User);

                if (result.IsSuccess)
                {
                    // Notification is delayed by 2 seconds and flagged as a merchant-worker
                    // self-assignment; the receipt job below is enqueued without delay.
                    HangfireBackgroundJobManager.Instance.Enqueue<MerchantAssignWorkerNotifyJob, MerchantAssignWorkerNotifyJobArgs>(new MerchantAssignWorkerNotifyJobArgs
                    {
                        OrderId = order.Id,
                        IsMerchantWorkerWantYou = true


                    }, TimeSpan.FromSeconds(2));
                    if ((order.Source == MeiTuanOrder.SERVICE_SOURCE || order.Source == MeiTuanV2Order.SERVICE_SOURCE || order.Source == MeiTuanMaintenanceOrder.SERVICE_SOURCE || order.Source == ServiceSourceEnum.TaobaoLife))
                    {
                        HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaWorkerReceiptOrderJob, ThirdPaWorkerReceiptOrderJob.ThirdPaWorkerReceiptOrderJobArgs>(new ThirdPaWorkerReceiptOrderJob.ThirdPaWorkerReceiptOrderJobArgs
                        {
                            orderId = order.Id.ToString().ToUpper(),
                            workerId = $"{worker.Id}",
                            workerName = worker.Name,
                            workerPhone = worker.PhoneNumber
                        });
                    }
                }
                else
                {
                    // Failure passes through the processor's own error code and message instead of
                    // a description from ErrorCode.
                    return new Meta
                    {
                        ErrorCode = result.ErrorCode.GetHashCode().ToString(),
                        ErrorMsg = result.Message
                    };
                }


            }

            // Reached by the independent-worker path once both Taolife checks pass and by the
            // merchant-worker path after a successful assignment.
            return new Meta {ErrorCode = ((int) ErrorCode.SUCCESS).ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS)};


        }

        /// <summary>
        /// Merchant variant of the same flow. Unlike the worker callback it checks the merchant's
        /// permission before parsing the order id, applies the AssignWorker status cap before the
        /// refund check, and wraps the grab and Taolife sync in a transaction.
        /// </summary>
        private Meta LockIWantUMerchant(LockIWantYouMerchantModel lockModel)
        {
            var code = ErrorCode.SERVICE_ERROR;
            // Services and User are loaded with the merchant; only a verified, enabled, not
            // deleted merchant for this user qualifies.
            var merchant =
                Ioc.Kernel.Get<IMerchantRepository>()
                    .All.Include(x => x.Services)
                    .Include(x => x.User)
                    .FirstOrDefault(x => x.IsDelete == false && x.UserId == lockModel.UserId && x.IsEnable && x.Status == MerchantStatus.Verified);
            if (merchant == null)
            {
                return new Meta
                {
                    ErrorCode = ((int)ErrorCode.MERCHANT_NO_EXIST).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MERCHANT_NO_EXIST)
                };
            }

          

            //师傅的限制
            if (!merchant.AllowAcceptOrder)
            {
                return new Meta
                {
                    ErrorCode = ((int)ErrorCode.WORKER_FORBIDEN_ACCEPT_ORDER).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WORKER_FORBIDEN_ACCEPT_ORDER)
                };
            }



            Guid oId;
            // A non-Guid order id reports the MERCHANT_NO_EXIST code, with a message that names
            // the rejected value.
            if (!Guid.TryParse(lockModel.OrderId, out oId))
            {
                return new Meta { ErrorCode = ((int)ErrorCode.MERCHANT_NO_EXIST).ToString(),ErrorMsg = $"{"OrderId"}:{lockModel.OrderId},参数必须是Guid" };
            }

            var order = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(r=>r.ServiceType).Include(r=>r.Refunds).FirstOrDefault(r=>r.Id==oId);
            if (order == null)
            {
                return new Meta
                {
                    ErrorCode = ((int)ErrorCode.NO_ORDER_ACCESS).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NO_ORDER_ACCESS)
                };
            }
            if (order.Status == OrderStatusEnum.Canceled)
            {
                return new Meta
                {
                    ErrorCode = ((int) ErrorCode.ORDER_ALREADY_CANCELD).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_ALREADY_CANCELD)    
                };
            }

            // Same cap as for independent workers: the order's status may be at most AssignWorker.
            if (order.Status.GetHashCode() > OrderStatusEnum.AssignWorker.GetHashCode())
            {
                return new Meta
                {
                    ErrorCode = ((int)ErrorCode.ORDER_HAS_SCRAMBLED).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_HAS_SCRAMBLED)
                };
            }
            if (order.Refunds != null && order.Refunds.Any(r => r.ApplicationFormsStatus == ApplicationFormsStatusEnum.Wait))
            {
                return new Meta
                {
                    ErrorCode = ((int)ErrorCode.ORDER_ALREADY_CANCELD).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_ALREADY_CANCELD)
                };
            }
            // The unit of work is resolved before the transaction starts so the same instance can
            // be handed to the processor below.
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            using (var t=unitOfWork.BeginTransaction())
            {
                try
                {
                    // The ConstructorArgument injects this unitOfWork into the processor, with
                    // inheritance to nested resolutions, so the processor writes through the same
                    // unit of work that owns transaction t.
                    var sop = Ioc.Kernel.Get<ScrambleOrderProcessor>(new ConstructorArgument("unitOfWork", unitOfWork, true));
                var grabbed=sop.IWANTYOU(order, merchant, lockModel.RewardId, ref code);

                if (!grabbed)
                {
                    // Returns from inside the using block without calling Commit.
                    return new Meta
                    {
                        ErrorCode = code.GetHashCode().ToString(),
                        ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(code)
                    };
                }

                        // 淘生活订单处理]
                        var taolifeOrder =
                            Ioc.Kernel.Get<ITaolifeOrderRepository>().First(r => r.taobao_order_id.ToString() == order.OrderCode);
                        // The Taolife status changes run inside the transaction and before Commit,
                        // so a mismatch returns DATA_ERROR without committing. The merchant's name
                        // and PhoneNumber are sent as server details.
                        if (taolifeOrder != null)
                        {
                            var serverInfo = new ProcessorTaolifeSync.ServerInfo()
                            {
                                serverName = merchant.Name,
                                serverPhone = merchant.PhoneNumber
                            };

                            var t1 = new Timer();
                            if (t1.IsChangeTaolifeStatusError(3, taolifeOrder.taobao_order_id))
                            {
                                return new Meta
                                {
                                    ErrorCode = ((int)ErrorCode.DATA_ERROR).ToString(),
                                    ErrorMsg = "淘生活订单与系统订单状态不一致"
                                };
                            }

                            if (t1.IsChangeTaolifeStatusError(4, taolifeOrder.taobao_order_id, serverInfo))
                            {
                                return new Meta
                                {
                                    ErrorCode = ((int)ErrorCode.DATA_ERROR).ToString(),
                                    ErrorMsg = "淘生活订单与系统订单状态不一致"
                                };
                            }
                        }

                        // Commit comes before any job is enqueued, so no job is queued for a grab
                        // that was not committed.
                        t.Commit();

                        // The receipt job here uses the merchant job type and the merchant's
                        // MobilePhone, not the PhoneNumber sent to Taolife.
                        if (order.Source == MeiTuanOrder.SERVICE_SOURCE || order.Source == MeiTuanV2Order.SERVICE_SOURCE || order.Source == MeiTuanMaintenanceOrder.SERVICE_SOURCE || order.Source == ServiceSourceEnum.TaobaoLife)
                        {
                            HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaMerchantReceiptOrderJob, ThirdPaMerchantReceiptOrderJob.ThirdPaMerchantReceiptOrderJobArgs>(new ThirdPaMerchantReceiptOrderJob.ThirdPaMerchantReceiptOrderJobArgs
                            {
                                orderId = order.Id.ToString().ToUpper(),
                                merchantId = $"{merchant.Id}",
                                merchantName = merchant.Name,
                                merchantPhone = merchant.MobilePhone
                            });
                        }


                        // Enqueued after the receipt job with no delay; the success Meta follows.
                        HangfireBackgroundJobManager.Instance.Enqueue<AcceptOrderNotifyJob, AcceptOrderNotifyJobArgs>(new AcceptOrderNotifyJobArgs { OrderId = order.Id });

                        return new Meta
                        {
                            ErrorCode = ((int)ErrorCode.SUCCESS).ToString(),
                            ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS)
                        };
                    }
                catch (Exception  ex)
                {
                    // Any exception thrown in the try block, from the processor, the Taolife
                    // calls, Commit or the enqueue calls, leads here: the transaction is rolled
                    // back, the exception is logged and DATA_SAVE_ERROR is returned.
                    t.RollBack();
                    LoggerHelper.Error(ex.Message, ex);
                    return new Meta
                    {
                        ErrorCode = ((int)ErrorCode.DATA_SAVE_ERROR).ToString(),
                        ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.DATA_SAVE_ERROR)
                    };
                }
            }
        
           
        }

    }
}
