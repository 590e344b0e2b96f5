/*
 * Serves merchants the list of open orders they may grab and passes a grab request on to a
 * scramble component. GetPendingOrders checks the token, reads the paging and sort options, and
 * returns a cached page if one exists. Otherwise it loads the active merchant, asks the
 * scramble-order repository for candidate order ids, loads those orders and their service
 * properties, keeps only grabbable ones, sorts and pages them, and caches the page for ten
 * seconds. testGetPendingOrders runs the same pipeline with fixed inputs and no token or cache.
 * IWANTYOU hands token, order id and reward id to ScrambleOrder.IWantU and returns the Meta it
 * produces.
 */
using DomainModel.Aggregate;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using DomainModel.Repository;
using DomainModel.Repository.NewService;
using DomainModel.Enum;
using Newtonsoft.Json.Linq;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using System.Data.Entity;
using Ninject;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.WorkerApi.Framework.Scramble;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.OrderAggregate;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public class MerchantScrambleController : ApiController
    {
        /// <summary>
        /// Format template for the per-request cache key, with slots for user id, page index, page
        /// size and sort type in that order. Env is built in once when the type is initialized, so
        /// keys from different environments never collide; for example user 7, page 2, size 10,
        /// sort 0 ends in ":get_pendingOrders:7:2:10:0".
        /// </summary>
        private static string _redis_key_merchant_scramble_get_pendingOrders = $"_redis_key_{ConfigService.Env}_merchant_scramble" + ":get_pendingOrders:{0}:{1}:{2}:{3}";
        /// <summary>
        /// 获取商家可抢的订单列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantScrambleOrderListResponse>> GetPendingOrders([FromBody]JObject obj)
        {
            var response = new BaseResponse<MerchantScrambleOrderListResponse>();

            if (obj == null)
            {
                response.Meta = new Meta { ErrorCode = ErrorCode.Invalid_param.GetHashCode().ToString(), ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Invalid_param) };
                return response;
            }

            // Read through dynamic, a property missing from the JSON comes back as null, so the
            // ?.ToString() calls below yield null instead of throwing.
            dynamic request = obj;

            var meta = new Meta { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };

            try
            {
                string token = request.Token?.ToString();
                string page_index = request.PageIndex?.ToString();
                string page_size = request.PageSize?.ToString();

                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.Invalid_Token.GetHashCode().ToString();
                    meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Invalid_Token);
                    response.Meta = meta;

                    return response;
                }

                // meta is passed by ref so the helper can change it; when it returns null,
                // whatever meta then holds is sent back unchanged.
                var t = new Framework.Common.Helper().VerifyToken(token, ref meta);
                if (t == null)
                {
                    response.Meta = meta;
                    return response;
                }

                int pageIndex = 0;
                int pageSize = 0;

                // Missing, blank or non-numeric values fall back to page 1 and size 10; "abc"
                // becomes 1, but "0" parses and is kept as 0.
                if (string.IsNullOrEmpty(page_index) || !int.TryParse(page_index, out pageIndex))
                {
                    pageIndex = 1;
                }

                if (string.IsNullOrEmpty(page_size) || !int.TryParse(page_size, out pageSize))
                {
                    pageSize = 10;
                }
                // 1 sorts by price, 2 by distance, and anything else by order time. A non-numeric
                // OrderBy makes Convert.ToInt32 throw, which the catch below turns into
                // Unspecified_error.
                int orderType = 0;
                if (!string.IsNullOrEmpty(request.OrderBy?.ToString()))
                {
                    orderType = Convert.ToInt32(request.OrderBy.ToString());
                }
                // The key covers every input that shapes the page, so each user, page, size and
                // sort combination is cached separately.
                var key = string.Format(_redis_key_merchant_scramble_get_pendingOrders, t.UserId, pageIndex, pageSize,orderType);
                var result = RedisHelper.GetStringSync(key, ConfigService.IndexEx2DBNum);

                // A cache hit is deserialized and returned with a success meta, so for up to ten
                // seconds the merchant lookup and its enable and accept-order checks are not
                // re-run for that key.
                if (!string.IsNullOrEmpty(result))
                {
                    var res = new BaseResponse<MerchantScrambleOrderListResponse>()
                    {
                        Body = BELVADEX.Caller.Framework.Json.JsonUtility.Instance.ToObject<MerchantScrambleOrderListResponse>(result)
                    };
                    res.Meta = meta;
                    return res;
                }

                // Services are eagerly loaded with the merchant, which is then passed to GetOrders
                // and into each MerchantPendingOrder.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.Services).FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == t.UserId && x.IsEnable && x.Status == 1);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.Merchant_Not_Exist.GetHashCode().ToString();
                    meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Merchant_Not_Exist);
                    response.Meta = meta;
                    return response;
                }
                if (merchant.AllowAcceptOrder == false)
                {
                    meta.ErrorCode = ErrorCode.Merchant_Stop_Order.GetHashCode().ToString();
                    meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Merchant_Stop_Order);
                    response.Meta = meta;
                    return response;
                }

                //订单
                var body = new MerchantScrambleOrderListResponse();

                // The keys of the result are matched against ServiceOrder.Id below, and the value
                // stored under each key is handed to MerchantPendingOrder.
                var orders = Ioc.Kernel.Get<IScrambleOrderRepository>().GetOrders(merchant, 50);
                if (orders != null)
                {
                    var orderRepo = Ioc.Kernel.Get<IServiceOrderRepository>();

                    // The query is only built here; nothing runs against the database until the
                    // Count call below.
                    var orderInfos = orderRepo.All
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


                    // This database count is overwritten after filtering, so the count in the
                    // response is the number of orders that passed the status, refund and
                    // service-property checks.
                    body.OrderCount = orderInfos.Count().ToString();

                    if (orderType == 1)
                    {
                        // A missing TotalPrice counts as 0, so orders with no price end up last in
                        // the descending sort.
                        orderInfos = orderInfos.OrderByDescending(r => r.TotalPrice.HasValue ? r.TotalPrice : 0);
                    }
                    else if (orderType == 2)
                    {
                    }
                    else
                    {
                        orderInfos = orderInfos.OrderByDescending(r => r.CreateTime);
                    }

                    // Runs the order query and collects the service type ids used to narrow the
                    // property query.
                    var serviceIds = orderInfos.Select(x => x.ServiceType.Id).ToList();

                    // Deferred as well; each loop pass below runs its own narrowed query against
                    // it.
                    var serviceInfos = Ioc.Kernel.Get<IServicePropertyRepository>().All
                        .Include(x => x.ServiceProduct)
                        .Include(x => x.ServicePropertyPrices)
                        .Include(x => x.RewardConfigurations)
                        .Where(x => !x.IsDelete && serviceIds.Contains(x.ServiceTypeId));
                    // Enumerating orderInfos runs the order query again, and every pass awaits one
                    // more query for that order's service property.
                    foreach (var order in orderInfos)
                    {
                        var serviceInfo = await serviceInfos.FirstOrDefaultAsync(x => !x.IsDelete && x.ServiceTypeId == order.ServiceType.Id);
                        // An order whose service type has no undeleted property is left out of the
                        // list.
                        if (serviceInfo == null)
                        {
                            continue;
                        }
                        // Only orders still waiting to be accepted, whose refund has not passed
                        // audit, are offered.
                        if (order != null && order.Status == OrderStatusEnum.Stay_Accept && order.RefundStatus != ApplicationFormsStatusEnum.Audit_Pass)
                        {
                            body.Orders.Add(new MerchantPendingOrder(order, merchant,
                                serviceInfo, orders[order.Id]));
                        }
                    }
                }
                // From here the work is in memory. This sort decides the final order, and sort
                // type 2 is applied only here, by ascending distance.
                body.OrderCount = body.Orders.Count().ToString();
                if (orderType == 1)
                {
                    body.Orders = body.Orders.OrderByDescending(r => r._price).ToList();
                }
                else if (orderType == 2)
                {
                    body.Orders = body.Orders.OrderBy(r => r._distance).ToList();
                }
                else
                {
                    body.Orders = body.Orders.OrderByDescending(r => r._orderTime).ToList();
                }
                // Paging comes after filtering, so pages are cut from the grabbable list; page 3
                // with size 10 skips 20 and takes up to 10. A page index of 0 gives a negative
                // skip, which LINQ treats as no skip.
                body.Orders = body.Orders.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                // Only a fully built page is cached; early returns and exceptions leave the key
                // empty, so the next call rebuilds it.
                RedisHelper.InsertStringSync(key, BELVADEX.Caller.Framework.Json.JsonUtility.Instance.ToJsonString(body), TimeSpan.FromSeconds(10), ConfigService.IndexEx2DBNum);
                response.Body = body;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as Unspecified_error; the outer response.Meta
                // assignment then carries that code back.
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unspecified_error.GetHashCode().ToString();
                meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unspecified_error);
            }

            response.Meta = meta;

            return response;
        }

        /// <summary>
        /// 测试可抢单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantScrambleOrderListResponse>> testGetPendingOrders()
        {
            // Mirrors GetPendingOrders with fixed user, paging and sort values and no token check
            // or cache, so results always come straight from the database.
            var response = new BaseResponse<MerchantScrambleOrderListResponse>();

            var meta = new Meta { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };

            try
            {
                int UserId = 448815;
                int pageIndex = 1;
                int pageSize = 10;
                int orderType = 0;

                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.Services).FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == UserId && x.IsEnable && x.Status == 1);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.Merchant_Not_Exist.GetHashCode().ToString();
                    meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Merchant_Not_Exist);
                    response.Meta = meta;
                    return response;
                }
                if (merchant.AllowAcceptOrder == false)
                {
                    meta.ErrorCode = ErrorCode.Merchant_Stop_Order.GetHashCode().ToString();
                    meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Merchant_Stop_Order);
                    response.Meta = meta;
                    return response;
                }

                //订单
                var body = new MerchantScrambleOrderListResponse();

                var orders = Ioc.Kernel.Get<IScrambleOrderRepository>().GetOrders(merchant, 50);
                // Writes a monitor log line that starts with the number of candidate order ids.
                WebApiCommon.LoggerHelper.Monitor(orders.Keys.Count + ",qa orders Keys:" + orders.Keys.ToList());
                if (orders != null)
                {
                    var orderRepo = Ioc.Kernel.Get<IServiceOrderRepository>();

                    var orderInfos = orderRepo.All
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

                    // Overwritten after filtering, as in GetPendingOrders.
                    body.OrderCount = orderInfos.Count().ToString();

                    if (orderType == 1)
                    {
                        orderInfos = orderInfos.OrderByDescending(r => r.TotalPrice.HasValue ? r.TotalPrice : 0);
                    }
                    else if (orderType == 2)
                    {

                    }
                    else
                    {
                        orderInfos = orderInfos.OrderByDescending(r => r.CreateTime);
                    }
                    // Unlike GetPendingOrders, the database query is paged before filtering, so at
                    // most one page of orders is loaded; the in-memory paging below then takes
                    // from those survivors, and with page 1 it keeps them all.
                    orderInfos = orderInfos.Skip((pageIndex - 1) * pageSize).Take(pageSize);

                    var serviceIds = orderInfos.Select(x => x.ServiceType.Id).ToList();


                    var serviceInfos = Ioc.Kernel.Get<IServicePropertyRepository>().All
                        .Include(x => x.ServiceProduct)
                        .Include(x => x.ServicePropertyPrices)
                        .Include(x => x.RewardConfigurations)
                        .Where(x => !x.IsDelete && serviceIds.Contains(x.ServiceTypeId));
                    // Same per-order property lookup and status and refund filter as
                    // GetPendingOrders.
                    foreach (var order in orderInfos)
                    {
                        var serviceInfo = await serviceInfos.FirstOrDefaultAsync(x => !x.IsDelete && x.ServiceTypeId == order.ServiceType.Id);
                        if (serviceInfo == null)
                        {
                            continue;
                        }
                        if (order != null && order.Status == OrderStatusEnum.Stay_Accept && order.RefundStatus != ApplicationFormsStatusEnum.Audit_Pass)
                        {
                            body.Orders.Add(new MerchantPendingOrder(order, merchant,
                                    serviceInfo, orders[order.Id]));
                        }
                    }
                }
                // The count reported here covers only the orders kept from the already-paged
                // query.
                body.OrderCount = body.Orders.Count().ToString();
                if (orderType == 1)
                {
                    body.Orders = body.Orders.OrderByDescending(r => r._price).ToList();
                }
                else if (orderType == 2)
                {
                    body.Orders = body.Orders.OrderBy(r => r._distance).ToList();
                }
                else
                {
                    body.Orders = body.Orders.OrderByDescending(r => r._orderTime).ToList();
                }
                body.Orders = body.Orders.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();

                // The result is not cached, so repeated calls always hit the database.
                response.Body = body;
            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unspecified_error.GetHashCode().ToString();
                meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unspecified_error);
            }

            response.Meta = meta;

            return response;
        }

        [HttpPost]
        public BaseResponse<Object> IWANTYOU(JObject obj)
        {
            // Only Meta is ever set on this response; Body stays at its default.
            var res = new BaseResponse<Object>();
            if (obj == null)
            {
                res.Meta = new Meta { ErrorCode = ErrorCode.Invalid_param.GetHashCode().ToString(), ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Invalid_param) };
                return res;
            }

            dynamic request = obj;
            // The whole grab action is handed to ScrambleOrder.IWantU, and its returned Meta
            // becomes the response status. Missing fields arrive as null strings, and the final
            // argument is always true here.
            res.Meta = new ScrambleOrder().IWantU(request.Token?.ToString(), request.OrderId?.ToString(), request.RewardId?.ToString(), true);
            return res;
        }
    }
}
