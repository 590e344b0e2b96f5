/*
 * Handles a merchant's request to hand one of its service orders to another of its workers.
 * ReAssignWorker reads Token, OrderId and WorkerId from a dynamic body and checks them in turn. It
 * then loads the merchant from the token's user, the worker within that merchant, and the order
 * that merchant provides, stopping at the first failure. ServiceOrderProcessor performs the
 * reassignment, and on success a notification job is queued. Every outcome is reported only
 * through result.Meta.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using DomainModel.Aggregate;
using BELVADEX.Caller.DI;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using System.Data.Entity;
using System.Linq;
using Ninject;
using WebApiCommon;
using WebApiCommon.Jobs;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户订单接口
    /// </summary>
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// 重新分配师傅
        /// </summary>
        /// <param name="obj">订单ID和师傅ID</param>
        /// <returns></returns>
        public async Task<BaseResponse<object>> ReAssignWorker(dynamic obj)
        {
            var result = new BaseResponse<object>();
            // A missing body is rejected before the try block, so this path never reaches logging
            // or token checks.
            if (obj == null)
            {
                result.Meta = new Meta()
                {
                    ErrorCode = ErrorCode.ParamsNull.GetHashCode().ToString(),
                    ErrorMsg = ErrorCode.ParamsNull.GetDescriptionFromEnumValue()
                };
                return result;
            }
            // Starts as NoError and is overwritten by whichever check fails; if none fails, it is
            // returned unchanged at the end.
            var meta = new Meta()
            {
                ErrorCode = ErrorCode.NoError.GetHashCode().ToString(),
                ErrorMsg = ErrorCode.NoError.GetDescriptionFromEnumValue()
            };
            try
            {
                // The null-conditional calls make a missing property yield null rather than throw,
                // so absent fields reach the emptiness checks below.
                string token = obj.Token?.ToString();
                string orderId = obj.OrderId?.ToString();
                string workerId = obj.WorkerId?.ToString();
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.TokenIsNull.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.TokenIsNull.GetDescriptionFromEnumValue();
                    result.Meta = meta;
                    return result;
                }
                // VerifyToken receives meta by reference; when it returns null, meta is returned
                // exactly as that call left it.
                var tokenObject = new Helper().VerifyToken(token, ref meta);
                if(tokenObject == null)
                {
                    result.Meta = meta;
                    return result;
                }
                // OrderId is checked only after the token, so an anonymous caller gets a token
                // error even when other fields are missing.
                if (string.IsNullOrWhiteSpace(orderId))
                {
                    meta.ErrorCode = ErrorCode.ParamsNull.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "OrderId");
                    result.Meta = meta;
                    return result;
                }
                if (string.IsNullOrWhiteSpace(workerId))
                {
                    meta.ErrorCode = ErrorCode.ParamsNull.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "WorkerId");
                    result.Meta = meta;
                    return result;
                }
                int wid;
                // WorkerId must parse as an int; for example "12" gives wid 12, while "12a" is
                // rejected here.
                if(!int.TryParse(workerId,out wid))
                {
                    meta.ErrorCode = ErrorCode.ParamsNull.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}:{1}必须位数字","WorkerId",workerId);
                    result.Meta = meta;
                    return result;
                }
                // OrderId is not pre-validated, so a malformed value makes the Guid constructor
                // throw FormatException, which the catch block reports as UnknownException.
                Guid id = new Guid(orderId);
                //当前正在操作的商户
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.User).FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == tokenObject.UserId);
                // The merchant is the non-deleted record whose UserId matches the token's user;
                // its User is included for the processor call below.
                if(merchant == null)
                {
                    meta.ErrorCode = ErrorCode.MerchantNotFound.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.MerchantNotFound.GetDescriptionFromEnumValue();
                    result.Meta = meta;
                    return result;
                }
                //当前分配的师傅
                var worker = await Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.User).FirstOrDefaultAsync(x => !x.IsDelete &&  x.MerchantId ==  merchant.Id && x.Id == wid);
                // The lookup also filters on merchant.Id, so a worker belonging to another
                // merchant is reported as not found.
                if(worker == null)
                {
                    meta.ErrorCode = ErrorCode.WorkerNotFound.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.WorkerNotFound.GetDescriptionFromEnumValue();
                    result.Meta = meta;
                    return result;
                }
                // The order must have this merchant's user as its provider with provider type
                // Merchant, so another provider's order also yields OrderNotFound.
                var order = await Ioc.Kernel.Get<IServiceOrderRepository>().All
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
                     .Where(x => x.ServiceProviderId == merchant.UserId &&
                        x.ServiceProviderType == UserTypeEnum.Merchant).FirstOrDefaultAsync(x => x.Id == id);
                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.OrderNotFound.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.OrderNotFound.GetDescriptionFromEnumValue();
                    result.Meta = meta;
                    return result;
                }
                // The processor gets the loaded order, the worker and the merchant's user, and
                // returns a success flag, error code and message.
                var output = Ioc.Kernel.Get<ServiceOrderProcessor>().MerchantReAssignWorker(order, worker, merchant.User);
                if (output.IsSuccess)
                {
                    // The notify job is queued only after a successful reassignment and runs after
                    // a two-second delay, carrying just the order id.
                    HangfireBackgroundJobManager.Instance.Enqueue<MerchantAssignWorkerNotifyJob, MerchantAssignWorkerNotifyJobArgs>(new MerchantAssignWorkerNotifyJobArgs()
                    {
                        OrderId = order.Id
                    }, TimeSpan.FromSeconds(2));
                }
                else
                {
                    // The processor's own message is passed through instead of the enum
                    // description.
                    meta.ErrorCode = output.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = output.Message;
                    result.Meta = meta;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block, including failures in the data lookups, is
                // logged and then reported as UnknownException.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UnknownException.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.UnknownException.GetDescriptionFromEnumValue();
            }
            result.Meta = meta;
            return result;
        }
    }
}
