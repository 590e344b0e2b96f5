/*
 * Serves the worker-facing grab-order endpoints: GetPendingOrders returns a page of grabbable
 * orders, and IWANTYOU passes a grab request to ScrambleOrder and returns the meta it produces.
 * The listing path checks the input, the token and the worker's acceptance flag before it reads
 * the Redis cache, so these checks run even when the answer comes from the cache. On a cache miss
 * it takes candidate orders from the scramble repository, loads them with related data, sorts and
 * pages them in the query, and then drops orders that fail the service-property, status or refund
 * checks. The finished body is cached for ten seconds under a key built from the user, page, size
 * and sort.
 */
using DomainModel.Common;
using DomainModel.Repository;
using DomainModel.Repository.NewService;
using Newtonsoft.Json.Linq;
using Ninject;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Json;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Framework.Scramble;
using BELVADEX.Caller.WorkerApi.Models.Scramble;
using WebApiCommon;
using WebApiCommon.ResponseBody.Scramble;
using BELVADEX.Caller.Framework.Cache;
using DomainModel.Aggregate.OrderAggregate;
using BELVADEX.Caller.Framework.BasicModels;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// Each action builds its own BaseResponse, and errors are reported only through Meta's code
    /// and message.
    /// </summary>
    public class ScrambleController : ApiController
    {
        /// <summary>
        /// The environment-scoped prefix is fixed once, and four placeholders are left for user id,
        /// page index, page size and sort. For example, user 7, page 2, size 10 and sort 1 end the
        /// key with ":get_pendingOrders:7:2:10:1".
        /// </summary>
        private static string _redis_key_scramble_get_pendingOrders = string.Format("_redis_key_{0}_scramble", ConfigService.Env) + ":get_pendingOrders:{0}:{1}:{2}:{3}";

        /// <summary>
        /// 获取可抢单列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<ScrambleOrderListResponse>> GetPendingOrders(JObject input)
        {
            // A null body returns at once with the parameter error code and no Body.
            if (input == null)
            {
                return new BaseResponse<ScrambleOrderListResponse>
                {
                    Meta = new Meta()
                    {
                        ErrorCode = ErrorCode.PARAM.GetHashCode().ToString(),
                        ErrorMsg = ErrorCode.PARAM.GetDescriptionFromEnumValue()
                    },
                };
            }
            var meta = new Meta();
            var pageIndex = 1;
            // A missing or empty value keeps the default of 1. Text that is not numeric makes
            // Convert.ToInt32 throw a FormatException, so it is not turned into a parameter error.
            if (input.Property("PageIndex")?.Value != null && !string.IsNullOrEmpty(input.Property("PageIndex")?.Value.ToString()))
                pageIndex = Convert.ToInt32(input.Property("PageIndex")?.Value.ToString());
            var pageSize = 10;
            if (input.Property("PageSize")?.Value != null && !string.IsNullOrEmpty(input.Property("PageSize")?.Value.ToString()))
                pageSize = Convert.ToInt32(input.Property("PageSize")?.Value.ToString());
            var orderBy = 0;
            if (input.Property("OrderBy")?.Value != null && !string.IsNullOrEmpty(input.Property("OrderBy")?.Value.ToString()))
                orderBy = Convert.ToInt32(input.Property("OrderBy")?.Value.ToString());

            // VerifyToken receives meta by reference. When it returns null, the code below
            // overwrites meta's code and message with the not-logged-in error.
            IToken token = new Helper().VerifyToken(input.Property("Token")?.Value.ToString(), ref meta);
            if (token == null)
            {
                meta.ErrorCode = ErrorCode.USER_NOT_LOGIN.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.USER_NOT_LOGIN.GetDescriptionFromEnumValue();
                return new BaseResponse<ScrambleOrderListResponse>
                {
                    Meta = meta,
                    Body = null
                };
            }

            var workerRepo = Ioc.Kernel.Get<IWorkerRepository>();
            // Only a worker that is not deleted, is enabled and has Status YES counts as logged
            // in. Any other worker gets the user-not-exist error.
            var worker = await workerRepo.All.FirstOrDefaultAsync(x => x.UserId == token.UserId && !x.IsDelete && x.IsEnable && x.Status == (int)CommonEnum.YesOrNo.YES);
            if (worker == null)
            {
                return new BaseResponse<ScrambleOrderListResponse>
                {
                    Meta = new Meta()
                    {
                        ErrorCode = ErrorCode.USER_NOT_EXIST.GetHashCode().ToString(),
                        ErrorMsg = ErrorCode.USER_NOT_EXIST.GetDescriptionFromEnumValue()
                    },
                    Body = null
                };
            }
            if (!worker.AllowAcceptOrder)
            {
                return new BaseResponse<ScrambleOrderListResponse>
                {
                    Meta = new Meta()
                    {
                        ErrorCode = ErrorCode.WORKER_ALLOW_ACCEPT_ORDER_FOBIDDEN.GetHashCode().ToString(),
                        ErrorMsg = ErrorCode.WORKER_ALLOW_ACCEPT_ORDER_FOBIDDEN.GetDescriptionFromEnumValue()
                    },
                    Body = null
                };
            } //判断是否被约束

            // Because the key includes the user id, each worker has a separate cache entry for
            // each page, size and sort.
            var redisKey = string.Format(_redis_key_scramble_get_pendingOrders, token.UserId, pageIndex, pageSize, orderBy);
            var stringResult = RedisHelper.GetStringSync(redisKey, ConfigService.IndexEx2DBNum);
            // On a hit the stored JSON is returned as it stands, so for up to ten seconds order
            // changes do not show in that page.
            if (!string.IsNullOrEmpty(stringResult))
            {
                meta.ErrorCode = ErrorCode.NONE.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.NONE.GetDescriptionFromEnumValue();
                return new BaseResponse<ScrambleOrderListResponse>()
                {
                    Body = JsonUtility.Instance.ToObject<ScrambleOrderListResponse>(stringResult),
                    Meta = meta,
                };
            }

            // The result is keyed by order id. Its keys limit the query below, and its values are
            // passed to each PendingOrder.
            var orders = Ioc.Kernel.Get<IScrambleOrderRepository>().GetOrders(worker, 50); //获取50个待抢单
            var responseBody = new ScrambleOrderListResponse
            {
                Orders = new List<PendingOrder>(orders.Count)
            };
            var serviceOrderRepo = Ioc.Kernel.Get<IServiceOrderRepository>();
            var allOrders = serviceOrderRepo
                .All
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
                .Where(x => x.ServiceType != null && orders.Keys.Contains(x.Id));
            // This count is taken before paging and before the filters in the loop, so it can be
            // larger than the number of orders returned.
            responseBody.OrderCount = allOrders.Count().ToString();

            // 1 sorts by price, highest first, with a missing price counted as 0; 2 sorts by Id;
            // any other value sorts by newest creation time.
            if (orderBy == 1)
            {
                allOrders = allOrders.OrderByDescending(r => r.TotalPrice.HasValue ? r.TotalPrice : 0);
            }
            else if (orderBy == 2)
            {
                allOrders = allOrders.OrderBy(r => r.Id);
            }
            else
            {
                allOrders = allOrders.OrderByDescending(r => r.CreateTime);
            }

            // Paging runs in the query. For example, page 3 with size 10 skips 20 rows and takes
            // 10.
            allOrders = allOrders.Skip((pageIndex - 1) * pageSize).Take(pageSize);


            // The service type ids come from the current page only, so the property query covers
            // just those types.
            var serviceIds = allOrders.Select(x => x.ServiceType.Id).ToList();
            var servicePropertyRepo = Ioc.Kernel.Get<IServicePropertyRepository>();
            var servicePropertys = servicePropertyRepo
                .All
                .Include(x => x.ServiceProduct)
                .Include(x => x.ServicePropertyPrices)
                .Include(x => x.RewardConfigurations)
                .Where(x => !x.IsDelete && serviceIds.Contains(x.ServiceTypeId));

            //组装返回体
            foreach (var order in allOrders)
            {
                // This runs one query per order and takes the first non-deleted property for the
                // order's service type. An order with no such property is left out.
                var property = await servicePropertys
                    .FirstOrDefaultAsync(x => !x.IsDelete && x.ServiceTypeId == order.ServiceType.Id);
                if (property == null)
                {
                    continue;
                }

                //只返回与师傅归属相匹配状态的订单
                if (!(worker.MerchantId != null && order.Status == OrderStatusEnum.Server)
                    && !(worker.MerchantId == null && order.Status == OrderStatusEnum.ClosePayment))
                {
                    // A worker with a MerchantId sees only orders in Server status, and a worker
                    // without one sees only ClosePayment orders. Every other order is skipped.
                    continue;
                }

                if (order.RefundStatus == ApplicationFormsStatusEnum.BeingProcessed)
                {
                    // An order with a refund in BeingProcessed state is hidden even when its
                    // status matches.
                    continue;
                }

                // The value for this order from the scramble result goes to PendingOrder together
                // with the order, the worker and the property.
                responseBody.Orders.Add(new PendingOrder(order, worker, property, orders[order.Id]));
            }

            //Redis缓存10s
            RedisHelper.InsertStringSync(redisKey, JsonUtility.Instance.ToJsonString(responseBody), TimeSpan.FromSeconds(10), ConfigService.IndexEx2DBNum);
            // The cache is written before this return, so a repeat of the same request within ten
            // seconds is answered from the cache branch above.
            return new BaseResponse<ScrambleOrderListResponse>
            {
                Meta = (new Meta()
                {
                    ErrorCode = ErrorCode.NONE.GetHashCode().ToString(),
                    ErrorMsg = ErrorCode.NONE.GetDescriptionFromEnumValue()
                }),
                Body = responseBody
            };
        }
        /// <summary>
        /// 抢单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> IWANTYOU([FromBody] IWantYouInput input)
        {
            // The fourth argument is always false here. The Meta from IWantU becomes the whole
            // result, and Body stays unset.
            var meta = new ScrambleOrder().IWantU(input.Token, input.OrderId, input.RewardId,false);
            var response = new BaseResponse<object>();
            response.Meta = meta;
            return response;
        }
    }
}
