/*
 * Returns the order list for the merchant tied to a caller's token, as a WeChat back-office app
 * endpoint. The query-string object is read as strings. The token is checked, and then a Redis
 * entry keyed on the request is looked up. On a miss, the merchant is loaded and its non-cancelled
 * orders are read newest first. These are filtered in memory by status, by service type and by
 * existence of a matching service property, then optionally paged. Each order is mapped with its
 * property and the client version, and the result is cached for ten seconds.
 */
using DomainModel.Aggregate;
using DomainModel.Repository;
using DomainModel.Repository.NewService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Json;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Aggregate.AuditAggregate;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.BasicEnum;
using System.Data.Entity;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantWxController : ApiController
    {
        /// <summary>
        /// 微信后台APP端获取服务商订单列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<BaseResponse<MerchantOrderListResponse>> GetOrderListV3([System.Web.Http.FromUri] dynamic obj)
        {
            // Body stays unset on every error path; only Meta carries the outcome.
            var response = new BaseResponse<MerchantOrderListResponse>();
            if (obj == null)
            {
                response.Meta = new Meta() { ErrorCode = ((int)ErrorCode.INVALID_INPUT).ToString(), ErrorMsg = ErrorCode.INVALID_INPUT.GetDescriptionFromEnumValue() };
                return response;
            }
            var req = obj;
            var meta = new Meta() { ErrorCode = ((int)ErrorCode.SUCCESS).ToString(), ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue() };
            try
            {
                // Each input is turned into a string with null-conditional calls, so absent query
                // parameters become null rather than throwing on the dynamic object.
                string tokenValue = req.Token?.ToString();
                string orderStatusValue = req.OrderStatus?.ToString();
                string isEnablePagingValue = req.IsEnablePaging?.ToString();
                string pageIndexValue = req.PageIndex?.ToString();
                string pageSizeValue = req.PageSize?.ToString();
                //校验 token
                if (string.IsNullOrWhiteSpace(tokenValue))
                {
                    meta.ErrorCode = ((int)ErrorCode.NO_TOKEN_SERVER_ERROR).ToString();
                    meta.ErrorMsg = ErrorCode.NO_TOKEN_SERVER_ERROR.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // VerifyToken may write its own error code into meta through the ref parameter,
                // and a null token returns that meta as-is.
                IToken token = new Framework.Common.Helper().VerifyToken(tokenValue, ref meta);
                if (token == null)
                {
                    response.Meta = meta;
                    return response;
                }
                // Only 10 (refunded) and 20 (pending) select a filter below. Any other integer,
                // such as 0, passes through and lists every status.
                if (string.IsNullOrEmpty(orderStatusValue) || !int.TryParse(orderStatusValue, out int orderStatus))
                {
                    meta.ErrorCode = ((int)ErrorCode.INVALID_INPUT).ToString();
                    meta.ErrorMsg = string.Format("{0}参数不正确；10：退款，20：待确定，0：全部", (object)req.OrderStatus);
                    response.Meta = meta;
                    return response;
                }
                // Paging is on only for the exact string "1"; "true" or "2" leave it off.
                var isEnablePaging = isEnablePagingValue == "1" ? true : false;
                // The key uses the raw page strings, not the parsed defaults, so a missing
                // PageIndex and "1" cache separately even though both yield page 1.
                var _redis_key_merchantwx_get_wx_order_list_ex = string.Format(MerchantWxController._redis_key_merchantwx_get_wx_order_list_ex, token.UserId, orderStatus, isEnablePaging, pageIndexValue, pageSizeValue, nameof(GetOrderListV3));
                //从缓存读取
                var stringSync = RedisHelper.GetStringSync(_redis_key_merchantwx_get_wx_order_list_ex, ConfigService.IndexEx2DBNum);
                // A cache hit skips the merchant lookup and every query, and returns the stored
                // body with success meta.
                if (!string.IsNullOrEmpty(stringSync))
                {
                    var _data = new BaseResponse<MerchantOrderListResponse> { Body = JsonUtility.Instance.ToObject<MerchantOrderListResponse>(stringSync) };
                    _data.Meta = meta;
                    return _data;
                }
                var headerValue = HeaderHelper.GetHeaderValue(System.Web.HttpContext.Current, "zjsh_version");
                // Dots are removed before parsing, so "1.2.3" becomes 123, and a missing header
                // means 100. A non-numeric header throws and ends in the server-error catch below.
                var versionNumber = string.IsNullOrEmpty(headerValue) ? 100 : int.Parse(headerValue.Replace(".", ""));
                // The merchant must be undeleted, enabled, accepting orders, in normal status and
                // linked to the token's user.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.Services)
                    .FirstOrDefaultAsync(x => !x.IsDelete && x.IsEnable && x.AllowAcceptOrder && x.Status == (int)StatusEnum.正常 && x.UserId == (int?)token.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.MERCHANT_NOT_EXIST).ToString();
                    meta.ErrorMsg = ErrorCode.MERCHANT_NOT_EXIST.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                var responseData = new MerchantOrderListResponse();
                // Orders are narrowed in the database to this user acting as a merchant-type
                // provider and this merchant, minus cancelled ones and those the merchant removed.
                // After ToListAsync, every later filter runs in memory.
                var renderList = await Ioc.Kernel.Get<IServiceOrderRepository>().All
                    .Include(o => o.Agent)
                    .Include(o => o.Client)
                    .Include(o => o.Coupon)
                    .Include(o => o.Evaluation)
                    .Include(o => o.PaymentRecord)
                    .Include(o => o.PaymentRecord.Payments)
                    .Include(o => o.Refunds)
                    .Include(o => o.Notes)
                    .Include(o => o.ServiceType)
                    .Include(o => o.Pictures)
                    .Include(o => o.OperatingRecords).Where(x => x.ServiceProviderId == token.UserId && x.ServiceProviderType == UserTypeEnum.服务商
                    && x.Status != OrderStatusEnum.已取消 && !x.MerchantDeleted && x.WxOrderMerchantId == merchant.Id).OrderByDescending(x => x.CreateTime).ToListAsync();

                renderList?.ForEach(x =>
                {
                    // Each order's Refunds are replaced by a separate repository query per order,
                    // so the Include above does not decide what the refund filter sees.
                    x.Refunds = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>()
                        .Find(o => o.Order.Id == x.Id).ToList();
                });
                //退款
                if (orderStatus == 10)
                {
                    // An order counts as refunded when any undeleted refund form of it has the
                    // refunded status.
                    renderList = renderList?.Where(x => x.Refunds != null && x.Refunds.Any(a => !a.IsDelete && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.已退款)).ToList();
                }
                else if (orderStatus == 20)//待确定
                {
                    var status = new List<OrderStatusEnum>()
                    {
                        OrderStatusEnum.已投保,
                        OrderStatusEnum.已派发,
                        OrderStatusEnum.已接单,
                    };
                    renderList = renderList?.Where(x => status.Contains(x.Status)).ToList();
                }
                //过滤，假数据
                renderList = renderList?.Where(x => x.ServiceType != null).ToList();

                // Only undeleted service properties are loaded; they both filter the orders and
                // feed each order's mapping.
                var serviceProperties = await Ioc.Kernel.Get<IServicePropertyRepository>().All
                    .Include(x => x.ServiceProduct)
                    .Include(x => x.ServicePropertyPrices)
                    .Where(x => !x.IsDelete).ToListAsync();
                var serviceTypeIds = serviceProperties.Select(x => x.ServiceTypeId);
                // An order with no ServiceTypeId is compared as 0. It is kept only if some
                // property has type id 0.
                renderList = renderList?.Where(x => serviceTypeIds.Contains(x.ServiceTypeId ?? 0)).ToList();


                //true：带分布  false：不带分页
                if (isEnablePaging)
                {
                    // A missing or non-numeric page index falls back to 1, and a size falls back
                    // to 10.
                    if (string.IsNullOrEmpty(pageIndexValue) || !int.TryParse(pageIndexValue, out int index))
                    {
                        index = 1;
                    }
                    if (string.IsNullOrEmpty(pageSizeValue) || !int.TryParse(pageSizeValue, out int size))
                    {
                        size = 10;
                    }
                    // Page 3 with size 10 skips 20 orders and takes the next 10. An index of 0
                    // gives a negative Skip, which skips nothing.
                    renderList = renderList?.Skip((index - 1) * size).Take(size).ToList();
                }
                if (renderList != null && renderList.Any())
                {
                    foreach (var order in renderList)
                    {
                        var serviceProperty = serviceProperties.FirstOrDefault(x => x.ServiceTypeId == order.ServiceTypeId);
                        responseData.OrderList.Add(new MerchantOrderResponse(order, serviceProperty, versionNumber));
                    }
                }
                // Empty results are cached too, so a new order can take up to ten seconds to
                // appear for the same key.
                RedisHelper.InsertStringSync(_redis_key_merchantwx_get_wx_order_list_ex, JsonUtility.Instance.ToJsonString(responseData), TimeSpan.FromSeconds(10), ConfigService.IndexEx2DBNum);
                response.Body = responseData;
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                // Any exception, including a bad version header, is logged and reported as a
                // server error with no body.
                meta.ErrorCode = ErrorCode.SERVER_ERROR.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.SERVER_ERROR.GetDescriptionFromEnumValue();
            }
            response.Meta = meta;
            return response;
        }
    }
}
