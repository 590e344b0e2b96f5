/*
 * ASP.NET Web API endpoints for a merchant's WeChat-facing order screens: rejecting and agreeing
 * to refunds, listing orders with refund totals, and order statistics. Refund actions run inside
 * MerchantTokenAction, which supplies the token and merchant; they are gated by a Redis IsAllowed
 * check on a per-order key before a named command is sent through ApiCommandBus. Query endpoints
 * run inside TokenAction and pick their filter from the token's account type. The order list
 * result is cached in Redis for five seconds under a key built from the account and the request
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries.Api.Merchant.MerchantWxOrder;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Exceptions;
using BELVADEX.Caller.Framework.Token;
using WebApiCommon;
using BELVADEX.Caller.Framework.BasicModels;
using YJ.Com.Redis.Util;
using System.Net.Http.Headers;
using System.Drawing.Imaging;
using BELVADEX.Caller.Data;
using System.Net.Http.Formatting;
using System.Security.Cryptography;
using BELVADEX.Caller.Framework.Utils;
using MerchantOrderListResponse = Queries.Api.Merchant.MerchantWxOrder.MerchantOrderListResponse;
using MerchantOrderStatisticsList = Queries.Api.Merchant.MerchantWxOrder.MerchantOrderStatisticsList;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantWxController : ApiController
    {
        private readonly TimeSpan expired = new TimeSpan(0, 0, 10);

        /// <summary>
        /// Every key template starts with ConfigService.Env, so each environment gets its own Redis
        /// keys; the remaining placeholders are filled per request with string.Format.
        /// </summary>
        private static string _cahce_merchantwx_reject_refund = string.Format("_cache_{0}_merchantwx", ConfigService.Env) + "_reject_refund.{0}.{1}";
        private static string _cahce_merchantwx_agree_refund = string.Format("_cache_{0}_merchantwx", ConfigService.Env) + "_agree_refund.{0}.{1}.{2}";
        private static string _redis_key_merchantwx_get_wx_order_list_ex = string.Format("_cache_{0}_merchantwx", ConfigService.Env) + "_get_wx_order_list_ex:{0}:{1}:{2}:{3}:{4}:{5}";
        private static string _redis_key_merchantwx_merchant_order_statistics_list = string.Format("_cache_{0}_merchantwx", ConfigService.Env) + "_merchant_order_statistics_list:{0}:{1}:{2}:{3}:{4}:{5}:{6}";
        private static string _redis_key_merchantwx_merchant_order_statistics = string.Format("_cache_{0}_merchantwx", ConfigService.Env) + "_merchant_order_statistics:{0}";

        /// <summary>
        /// 拒绝退款
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Compress]
        public async Task<BaseResponse<object>> RejectRefund(JObject obj)
        {
            // MerchantTokenAction returns an awaitable whose result is itself a task, so the first
            // await gets the inner task and the second gets the command's response.
            return await await MerchantTokenAction(async (token, merchant) =>
            {
                // The lock key is scoped to the merchant and order number; a missing order_no
                // becomes an empty string, so all such requests share one key for that merchant.
                string _lockkey = string.Format(_cahce_merchantwx_reject_refund, merchant.Id, (obj["order_no"] ?? "").ToString());
                // If IsAllowed refuses this key, the command is never sent and the exception below
                // is returned to the caller instead.
                if (RedisClientManager.GetClient(_lockkey).IsAllowed(10, 10))
                {
                    return await new ApiCommandBus().ExecuteAsync("Merchant_Refund_Reject", (IApiCommand apicmd) =>
                    {
                        apicmd.token = token;
                        apicmd.order_no = (obj["order_no"] ?? "").ToString();
                        apicmd.reason = (obj["reason"] ?? "").ToString();
                    });
                }

                throw new NormalException("退款接口10秒钟只能访问一次");

            });
        }

        /// <summary>
        /// 同意退款
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Compress]
        public async Task<BaseResponse<object>> AgreeRefund(JObject obj)
        {
            return await await MerchantTokenAction(async (token, merchant) =>
            {
                // This key adds the UTC day of the month and the caller's account id, so the limit
                // is per account, per order and per calendar day number.
                string _lockkey = string.Format(_cahce_merchantwx_agree_refund, DateTime.UtcNow.ToString("dd"), token.AccountId, (obj["order_no"] ?? "").ToString());
                if (RedisClientManager.GetClient(_lockkey).IsAllowed(1, 10))
                {
                    return await new ApiCommandBus().ExecuteAsync("Merchant_Refund_Agree", (IApiCommand apicmd) =>
                    {
                        apicmd.token = token;
                        apicmd.order_no = (obj["order_no"] ?? "").ToString();
                        apicmd.reason = (obj["reason"] ?? "").ToString();
                    });
                }

                throw new NormalException("退款接口1天对1个单1个人只能访问1次");

            });
        }
        #region 商户相关

        /// <summary>
        /// 1.9.获取门店订单列表及统计 (扩展)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Compress]
        public async Task<BaseResponse<MerchantOrderListResponse>> GetWxOrderListEx(JObject obj)
        {
            return await TokenAction(async (token) =>
            {
                var query = new MerchantGetWxOrderListEx(token);
                int sid = 0;
                // A missing or non-numeric wx_order_merchant_id leaves sid at 0, and that 0
                // becomes the merchant filter and part of the cache key.
                int.TryParse((obj["wx_order_merchant_id"] ?? "").ToString(), out sid);

                query.WxOrderMerchantId = sid;

                // The key holds account, merchant id and the raw i, s, StaffId and ServiceTypeId
                // fields; any other request field does not vary the key, so requests differing
                // only there share a cached response.
                string key = string.Format(_redis_key_merchantwx_get_wx_order_list_ex, token.AccountId, query.WxOrderMerchantId, (obj["i"] ?? "").ToString(), (obj["s"] ?? "").ToString(),
                 (obj["StaffId"] ?? "").ToString(), (obj["ServiceTypeId"] ?? "").ToString());
                // On a hit, the stored response is returned as-is, and the refund merge below does
                // not run again.
                if (RedisClientManager.GetClient().IsSet(key))
                {
                    return RedisClientManager.GetClient().GetDeserialized<BaseResponse<MerchantOrderListResponse>>(key);
                }

                var result = await query.ExecuteAsync(obj);

                if (result.data.refund != null)
                {
                    // Each row id must parse as a Guid; these ids restrict the refund lookup to
                    // orders on the current page.
                    List<Guid> orderids = result.data.list.Select(x => new Guid(x.id)).ToList();

                    var serviceTypes = Ioc.Get<IServiceTypeRepository>().Find(x => x.ParentId == 0);

                    //话费充值等非订单的退款
                    var OutOrderRefunds = Ioc.Get<IOrderRefundApplilcationFormsRepository>().Find(x => !x.IsDelete && orderids.Contains(x.OrderId ?? Guid.Empty) && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Pending && (x.OrderType == OrderTypeEnum.PHONE || x.OrderType == OrderTypeEnum.OTHER));
                    // A pending, not deleted refund form of type PHONE or OTHER counts here.
                    // Example: two such forms refunding 3.00 and 5.50 raise partnumber by 2 and
                    // partamount by 8.50.
                    result.data.refund.partnumber += OutOrderRefunds.Count();
                    // The sum is taken only when at least one form matched; otherwise 0 is added.
                    result.data.refund.partamount += OutOrderRefunds.Count() > 0 ? OutOrderRefunds.Sum(m => m.RealRefundAmount) : 0;

                    // partnumber includes the count from the query itself, so this branch can run
                    // with no matching forms; then datas stays empty and the concat changes
                    // nothing.
                    if (result.data.refund.partnumber > 0)
                    {
                        List<MerchantOrderListResponseData> datas = new List<MerchantOrderListResponseData>();

                        (from x in OutOrderRefunds
                         select new MerchantOrderListResponseData()
                         {
                             // Each form becomes a row marked with the Refund status; its times
                             // and amount come from the linked order, and its service type name is
                             // the top-level service type whose Id equals the OrderType enum's
                             // integer value.
                             id = x.OrderId.ToString(),
                             status = ((int)OrderStatusEnum.Refund).ToString(),
                             create_time = x.Order.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                             amount = x.Order.OrderAmount.ToString("0.00"),
                             order_type = OrderStatusEnum.Refund.GetDescriptionFromEnumValue(),
                             checked_time = x.Order.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                             service_type_name = serviceTypes.Where(y => y.ParentId == 0 && y.Id == x.OrderType.GetHashCode()).Select(a => a.Name).FirstOrDefault(),
                             service_type_id = x.OrderType.GetHashCode()
                         }).ToList().ForEach(c => datas.Add(c));

                        // The rows are appended after the page's existing rows, not sorted in
                        // among them.
                        result.data.list = result.data.list.Concat(datas).ToList();

                    }


                }

                // The merged result is cached for five seconds, so repeat calls within that window
                // skip the query and the refund lookup.
                RedisClientManager.GetClient().Set(key, result, TimeSpan.FromSeconds(5));
                return result;
            });
        }
        #endregion

        

        /// <summary>
        /// 门店订单统计
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Compress]
        public async Task<BaseResponse<MerchantOrderStatisticsResponse>> MerchantOrderStatistics(JObject obj)
        {
            return await TokenAction(async (token) =>
            {
                var query = new MerchantOrderStatistics();
                // Merchant tokens filter by WxOrderMerchantId set to the token's UserId; every
                // other account type filters by AccountId instead.
                if (token.ExType == BELVADEX.Caller.Framework.Token.AccountTypeEnum.Merchant)
                {
                    query.WxOrderMerchantId = token.UserId;
                }
                else
                {
                    query.AccountId = token.AccountId;
                }


                return await query.ExecuteAsync(obj);
            });
        }

        /// <summary>
        /// 门店订单统计列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Compress]
        public async Task<BaseResponse<MerchantOrderStatisticsListResponse>> MerchantOrderStatisticsList(JObject obj)
        {
            return await TokenAction(async (token) =>
            {
                // A merchant token uses its own UserId; any other account type uses ParentUserId,
                // and that value is passed to the query with the token.
                var userId = token.ExType == BELVADEX.Caller.Framework.Token.AccountTypeEnum.Merchant ? token.UserId : token.ParentUserId;
                var query = new MerchantOrderStatisticsList(token, userId);
                return await query.ExecuteAsync(obj);
            });
        }
    }

}
