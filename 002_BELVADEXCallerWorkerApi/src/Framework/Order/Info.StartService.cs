/*
 * Starts service on an order for the worker who holds the caller's token. It checks the token, the
 * order id, the worker's ownership of the order, that no refund has succeeded and that the worker
 * exists. Each failure sets an error code and message on meta and returns early. Once all checks
 * pass, ServiceOrderProcessor starts the service inside a transaction that is committed on
 * success. For some order sources a Hangfire job is then queued with the order id.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject.Parameters;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using WebApiCommon;
using BELVADEX.Caller.Framework.Token;
using WebApiCommon.Jobs;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    /// <summary>
    /// 订单
    /// </summary>
    public partial class Info
    {
        #region 开始服务

        /// <summary>
        /// 开始服务
        /// </summary>
        internal void StartService(dynamic acceptform, ref Meta meta)
        {
            // Null-conditional reads turn a null Token or OrderId into a null string, which the
            // checks below treat as missing.
            string tokenText = acceptform.Token?.ToString();
            string orderIdText = acceptform.OrderId?.ToString();
            if (string.IsNullOrEmpty(tokenText))
            {
                meta.ErrorCode = ((int)ErrorCode.TokenInvalid).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenInvalid);
                return;
            }
            // VerifyToken also receives meta, but a null result always ends with TokenInvalid
            // written over whatever it set.
            var token = new Helper().VerifyToken(tokenText, ref meta);
            if (token == null)
            {
                meta.ErrorCode = ((int)ErrorCode.TokenInvalid).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenInvalid);
                return;
            }

            if (string.IsNullOrEmpty(orderIdText))
            {
                meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParameterError);
                return;
            }

            // The Guid constructor expects standard Guid text and throws FormatException
            // otherwise.
            var id = new Guid(orderIdText);
            // The worker owns the order in two ways: as its direct provider (type Worker, provider
            // id equal to the user) or, for a WorkerGroup order, as the member in
            // AssignedToWorker. Any other order id gives OrderNotExist.
            var order = Ioc.Get<IServiceOrderRepository>().All.Include(a => a.Client).Include(a => a.ServiceType).FirstOrDefault(a => a.Id == id &&
            ((a.ServiceProviderType == UserTypeEnum.Worker
              && a.ServiceProviderId == token.UserId)
              || (a.ServiceProviderType == UserTypeEnum.WorkerGroup
              && a.AssignedToWorker == token.UserId)));
            if (order == null)
            {
                meta.ErrorCode = ((int)ErrorCode.OrderNotExist).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.OrderNotExist);
                return;
            }
            // Refunds are loaded in a separate query and stored on the order. One non-deleted
            // ApplySuccess form blocks the start, which reuses the OrderNotExist code with its own
            // message.
            order.Refunds = Ioc.Get<IOrderRefundApplilcationFormsRepository>().Find(x => x.Order.Id == order.Id).ToList();
            if (order.Refunds.Exists(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.ApplySuccess))
            {
                meta.ErrorCode = ((int)ErrorCode.OrderNotExist).ToString();
                meta.ErrorMsg = "订单有退款，不能开始服务。";
                return;
            }

            // Soft-deleted workers are skipped, and the User navigation must be loaded, or
            // UserNotExist is returned.
            var worker = Ioc.Get<IWorkerRepository>().All.Include(x => x.User).FirstOrDefault(x => !x.IsDelete && x.UserId == token.UserId);
            if (worker == null || worker.User == null)
            {
                meta.ErrorCode = ((int)ErrorCode.UserNotExist).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UserNotExist);
                return;
            }
            var unitOfWork = Ioc.Get<IUnitOfWork>();

            using (var trans = unitOfWork.BeginTransaction())
            {
                // The processor is built with the same unit of work that owns the transaction, so
                // its changes fall under this commit. The Ninject flag true lets the argument be
                // inherited by nested resolutions.
                var args = new ConstructorArgument("unitOfWork", unitOfWork, true);
                var orderProcessor = Ioc.Get<ServiceOrderProcessor>(args);
                var result = orderProcessor.StartService(order, worker);
                if (!result.IsSuccess)
                {
                    // For an int-backed enum, GetHashCode gives the enum's numeric value, so the
                    // code follows the same format as the other error codes.
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                    return;
                }
                trans.Commit();
                // True when the source is WeChatApplet, WeChatPublic, BiyingIos or
                // BaiduSmartProgram. For any other source no job is queued.
                if (!(order.Source != ServiceOrderSourceEnum.WeChatApplet
                    && order.Source != ServiceOrderSourceEnum.WeChatPublic
                    && order.Source != ServiceOrderSourceEnum.BiyingIos)
                    || order.Source == ServiceOrderSourceEnum.BaiduSmartProgram)
                {
                    // The job is queued after Commit, so it only ever sees a saved start.
                    HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaUpdateOrderStartServiceJob, ThirdPaUpdateOrderStartServiceJob.ThirdPaUpdateOrderStartServiceJobArgs>(
                         new ThirdPaUpdateOrderStartServiceJob.ThirdPaUpdateOrderStartServiceJobArgs()
                         {
                             orderId = order.Id.ToString().ToUpper(),
                         });
                }
            }

        }
        #endregion
    }
}
