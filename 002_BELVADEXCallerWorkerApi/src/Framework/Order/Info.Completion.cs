/*
 * Completes a service order for the worker identified by the request token and writes the outcome
 * into the caller's Meta. The token is checked first. A short-lived per-user cache entry then
 * blocks a second completion request from the same user within ten seconds. Only after that are
 * the user and order loaded and passed to ServiceOrderProcessor.Finish, whose result becomes the
 * error code and message.
 */
using System;
using System.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using DomainModel.Service;
using BELVADEX.Caller.DI;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Repository;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using Newtonsoft.Json;
using Ninject;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        public void CompleteOrder(dynamic obj, ref Meta meta)
        {
            IToken token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
            // When verification fails, the parameter-error code and message replace anything
            // VerifyToken may have written into meta.
            if (token == null)
            {
                meta.ErrorCode = ((int)ErrorCode.参数错误).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.参数错误);
                return;
            }



            var cacheKey = string.Format(CACHE_KEY_FINISHUSER, token.UserId);
            dynamic cacheValue = BELVADEX.Caller.Framework.CacheHelper.GetCache(cacheKey);

            // The request object is cached under this user's key and only expires after 10
            // seconds, so any repeat within that window is rejected.
            if (null == cacheValue)
            {
                TimeSpan cacheTime = new TimeSpan(0, 0, 10);
                BELVADEX.Caller.Framework.CacheHelper.SetCache(cacheKey, obj, cacheTime);
            }
            else
            {
                meta.ErrorCode = ((int)ErrorCode.账户序列中有正在处理的交易).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.账户序列中有正在处理的交易);
                return;
            }
            try
            {
                // A malformed OrderId throws here and reaches the catch, which logs the message
                // and rethrows.
                Guid orderId = new Guid(obj.OrderId.ToString());

                User finishUser = Ioc.Kernel.Get<IUserRepository>().First(t => t.UserId == token.UserId);
                ServiceOrder order = Ioc.Kernel.Get<IServiceOrderRepository>().First(t => t.Id == orderId);
                ActionResult result = Ioc.Kernel.Get<ServiceOrderProcessor>().Finish(order, finishUser);

                if (result.IsSuccess)
                {
                    meta.ErrorCode = ((int)ErrorCode.Success).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
                }
                else
                {
                    // On failure, the processor's own error code and message are passed through to
                    // the caller.
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                }
            }
            catch (Exception ex)
            {
                Log.Error("工人调用WorkerApi完成订单", ex.Message);
                throw;
            }

        }
    }
}
