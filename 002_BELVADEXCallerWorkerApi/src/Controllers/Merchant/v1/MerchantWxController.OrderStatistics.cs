/*
 * Two POST actions on the merchant controller return settlement statistics for the merchant that
 * owns a token. Both follow the same path: reject a null body, read Token, check it with
 * Helper().VerifyToken, load the active merchant for the token's user, then load that user's
 * settled, non-zero settlements with orders traded in the seven calendar days ending today.
 * Settlements are split into orders whose WxOrderMerchantId is 0 (ZjOrder) and orders whose
 * WxOrderMerchantId equals the merchant's Id (WxOrder). Each amount is TradeAmount, negated when
 * IsMinus. OrderStatistics caches its summary in Redis for ten seconds per user, while
 * OrderStatisticsList is not cached and adds a per-day breakdown.
 */
using Aop.Api;
using DomainModel.Aggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using Hangfire;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Web.Http;
using System.Linq;
using System.Threading.Tasks;
using WebApiCommon;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Json;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using BELVADEX.Caller.WorkerApi.Models.OrderModels;
using MerchantOrderStatisticsListResponse = BELVADEX.Caller.WorkerApi.Models.OrderModels.MerchantOrderStatisticsListResponse;
using MerchantOrderStatisticsList = BELVADEX.Caller.WorkerApi.Models.OrderModels.MerchantOrderStatisticsList;
using BELVADEX.Caller.DI;
using WebApiCommon.MethodExtension;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 微信读单
    /// </summary>
    public partial class MerchantWxController : ApiController
    {
        /// <summary>
        /// 获取数量统计（商户端）
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantOrderStatisticsResponse>> OrderStatistics([FromBody]JObject obj)
        {
            // The response starts without Meta; each early return sets Meta itself, and the normal
            // path sets it once at the end.
            BaseResponse<MerchantOrderStatisticsResponse> response = new BaseResponse<MerchantOrderStatisticsResponse>();
            // This check sits outside the try block, so a null body returns ParameterIsInValid
            // directly.
            if (obj == null)
            {
                response.Meta = new Meta()
                {
                    ErrorCode = ErrorCode.ParameterIsInValid.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParameterIsInValid)
                };
                return response;
            }
            // The JObject is read dynamically, so Token is looked up by name at runtime and a
            // missing property reads as null.
            dynamic jmodel = obj;
            // Meta starts as Success and is only overwritten when a check fails or an exception is
            // caught.
            Meta meta = new Meta()
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {
                // A missing Token becomes an empty string, so missing, empty and whitespace-only
                // tokens all fail the check below.
                string token = jmodel.Token == null ? string.Empty : jmodel.Token.ToString();
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.tokenIsNull.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.tokenIsNull);
                    response.Meta = meta;
                    return response;
                }
                else //验证token
                {
                    // Meta is passed by ref, so when VerifyToken returns null the method returns
                    // whatever meta it left behind.
                    IToken tokenModel = new Helper().VerifyToken(token, ref meta);
                    if (tokenModel == null)
                    {
                        response.Meta = meta;
                        return response;
                    }
                    else
                    {
                        // The key is formatted with the user id, so each user has a single cached
                        // summary.
                        string redisKey = string.Format(_redis_key_merchantwx_merchant_order_statistics, tokenModel.UserId);
                        var oldresultStr = RedisHelper.GetStringSync(redisKey, ConfigService.IndexEx2DBNum);
                        // A cache hit returns the stored body with the success meta and skips the
                        // merchant lookup and database queries below.
                        if (!string.IsNullOrEmpty(oldresultStr))
                        {
                            var col = new BaseResponse<MerchantOrderStatisticsResponse>
                            {
                                Body = JsonUtility.Instance.ToObject<MerchantOrderStatisticsResponse>(oldresultStr)
                            };
                            col.Meta = meta;
                            return col;
                        }

                        // The merchant must be not deleted, enabled, allowed to accept orders and
                        // in AllowAcceptOrder status; if several match, the first is used.
                        DomainModel.Aggregate.Merchant merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.IsEnable && x.AllowAcceptOrder && x.Status == MerchantStatus.AllowAcceptOrder && x.UserId == tokenModel.UserId);
                        if (merchant == null)
                        {
                            //商户信息已被删除
                            meta.ErrorCode = ErrorCode.WxMerchantInfoIsDeletedError.GetHashCode().ToString();
                            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WxMerchantInfoIsDeletedError);
                            response.Meta = meta;
                            return response;
                        }

                        var result = new MerchantOrderStatisticsResponse();
                        // With end at 23:59:59 today, the window covers seven calendar days. For
                        // example, at 15:00 on the 10th it runs from the 4th at 00:00 to the 10th
                        // at 23:59:59.
                        var start = DateTime.Now.Date.AddDays(-6);
                        var end = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                        // Order and its ServiceType are loaded eagerly, and ToListAsync brings the
                        // rows into memory so the groupings below run as in-memory LINQ; the Order
                        // != null filter lets them read x.Order safely.
                        var allSettlements = await Ioc.Kernel.Get<IMerchantSettlementRepository>().All.Include(x => x.Order)
                                   .Include(x => x.Order.ServiceType).Where(x => !x.IsDelete
                                   && x.UserId == merchant.UserId && x.Order != null && x.SettlementAmount != null && x.SettlementAmount != 0 && x.TradeTime >= start && x.TradeTime <= end && x.IsSettled).ToListAsync();//该商户历史结算数据

                        // Settlements whose order has any other WxOrderMerchantId fall into
                        // neither group and are counted nowhere.
                        var settlementSelfs = allSettlements.Where(x => x.Order.WxOrderMerchantId == 0);
                        // OrderCount counts distinct order ids, so several settlements on one
                        // order count once. For example, +100 and an IsMinus 30 on the same order
                        // give a count of 1 and an income of 70 before ToAppDisplay formats it.
                        result.ZjOrder = new MerchantZjOrderStatistics
                        {
                            OrderCount = settlementSelfs.Select(x => x.Order.Id).Distinct().Count().ToString(),
                            OrderIncome = settlementSelfs.Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay()
                        };
                        var settlements = allSettlements.Where(x => x.Order.WxOrderMerchantId == merchant.Id);
                        result.WxOrder = new MerchantWxOrderStatistics
                        {
                            OrderCount = settlements.Select(x => x.Order.Id).Distinct().Count().ToString(),
                            OrderIncome = settlements.Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay()
                        };
                        // Only a successful computation is cached; the ten-second expiry bounds
                        // how stale the numbers from the early return above can be.
                        RedisHelper.InsertStringSync(redisKey, JsonUtility.Instance.ToJsonString(result), TimeSpan.FromSeconds(10), ConfigService.IndexEx2DBNum);
                        response.Body = result;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the client gets SystemHandleException with an empty
                // body, because Body is only set after every query succeeds.
                LoggerHelper.Error(e.Message, e);
                meta.ErrorCode = ErrorCode.SystemHandleException.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SystemHandleException);
            }
            response.Meta = meta;
            return response;
        }

        /// <summary>
        /// （抢单、订单）结算列表（商户端）
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantOrderStatisticsListResponse>> OrderStatisticsList([FromBody]JObject obj)
        {
            BaseResponse<MerchantOrderStatisticsListResponse> response = new BaseResponse<MerchantOrderStatisticsListResponse>();
            // As in OrderStatistics, a null body is rejected before the try block.
            if (obj == null)
            {
                response.Meta = new Meta()
                {
                    ErrorCode = ErrorCode.ParameterIsInValid.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParameterIsInValid)
                };
                return response;
            }
            dynamic jmodel = obj;

            Meta meta = new Meta()
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };

            try
            {
                string token = jmodel.Token == null ? string.Empty : jmodel.Token.ToString();//Token     
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.tokenIsNull.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.tokenIsNull);
                    response.Meta = meta;
                    return response;
                }
                else
                {
                    // A null result returns the meta that VerifyToken left in place.
                    IToken tokenModel = new Helper().VerifyToken(token, ref meta);
                    if (tokenModel == null)
                    {
                        response.Meta = meta;
                        return response;
                    }
                    else
                    {
                        // The merchant filter matches OrderStatistics, so both actions accept the
                        // same merchants.
                        DomainModel.Aggregate.Merchant merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.IsEnable && x.AllowAcceptOrder && x.Status == MerchantStatus.AllowAcceptOrder && x.UserId == tokenModel.UserId);
                        if (merchant == null)
                        {
                            meta.ErrorCode = ErrorCode.WxMerchantInfoIsDeletedError.GetHashCode().ToString();
                            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WxMerchantInfoIsDeletedError);
                            response.Meta = meta;
                            return response;
                        }


                        var result = new MerchantOrderStatisticsListResponse();
                        // These two variables set the seven-day query window and are reused as
                        // per-day bounds inside the loop below.
                        var startDate = DateTime.Now.Date.AddDays(-6);
                        var endDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                        //MerchantSettlement
                        var allSettlements = (await Ioc.Kernel.Get<IMerchantSettlementRepository>().All.Include(x => x.Order)
                               .Include(x => x.Order.ServiceType).Where(x => !x.IsDelete
                               && x.UserId == merchant.UserId && x.Order != null && x.SettlementAmount != null && x.SettlementAmount != 0 && x.TradeTime >= startDate && x.TradeTime <= endDate && x.IsSettled).ToListAsync());

                        // These are deferred queries over the in-memory list, re-run by each Sum
                        // below.
                        var settlementSelfs = allSettlements.Where(x => x.Order.WxOrderMerchantId == 0);

                        var settlements = allSettlements.Where(x => x.Order.WxOrderMerchantId == merchant.Id);

                        // TotalOrderIncome stays numeric while the other two go through
                        // ToAppDisplay. OrderIncome takes trades up to now, and WaitFreezeIncome
                        // takes successful trades after now. Because the window ends at 23:59:59
                        // today, WaitFreezeIncome can only include trades dated later today.
                        result.ZjOrder = new MerchantOrderStatisticsList
                        {
                            List = new List<MerchantOrderStatistics>(),
                            TotalOrderIncome = settlementSelfs.Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount),
                            OrderIncome = settlementSelfs.Where(x => x.TradeTime <= DateTime.Now).Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay(),
                            WaitFreezeIncome = settlementSelfs.Where(x => x.IsSettled && x.IsSuccess && x.TradeTime > DateTime.Now).Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay()
                        };
                        result.WxOrder = new MerchantOrderStatisticsList
                        {
                            List = new List<MerchantOrderStatistics>(),
                            TotalOrderIncome = settlements.Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount),
                            OrderIncome = settlements.Where(x => x.TradeTime <= DateTime.Now).Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay(),
                            WaitFreezeIncome = settlements.Where(x => x.IsSettled && x.IsSuccess && x.TradeTime > DateTime.Now).Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay()
                        };
                        // i runs from 0 to 6, from today back to six days ago, so the list is
                        // ordered newest first and always has seven entries, empty days included.
                        for (var i = 0; i < 7; i++)
                        {
                            startDate = DateTime.Now.Date.AddDays(-i);
                            // Each day runs from midnight to 23:59:59, matching how the seven-day
                            // window was bounded.
                            endDate = startDate.AddDays(1).AddSeconds(-1);
                            var resultItem = new MerchantOrderStatistics
                            {
                                DateTimeOrder = startDate.ToString("MM月dd日")
                            };
                            // Each day uses the same group rule as the totals, but filters the
                            // full list again by that day's bounds.
                            var settlementSelfItems = allSettlements.Where(x => x.Order.WxOrderMerchantId == 0 && x.TradeTime >= startDate && x.TradeTime <= endDate).ToList();
                            resultItem.ZjOrder = new MerchantZjOrderStatistics
                            {
                                OrderCount = settlementSelfItems.Select(x => x.Order.Id).Distinct().Count().ToString(),
                                OrderIncome = settlementSelfItems.Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay()
                            };
                            var settlementItems = allSettlements.Where(x => x.Order.WxOrderMerchantId == merchant.Id && x.TradeTime >= startDate && x.TradeTime <= endDate).ToList();
                            resultItem.WxOrder = new MerchantWxOrderStatistics
                            {
                                OrderCount = settlementItems.Select(x => x.Order.Id).Distinct().Count().ToString(),
                                OrderIncome = settlementItems.Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount).ToAppDisplay()
                            };
                            // The same item object goes into both lists, so every entry carries
                            // both the ZjOrder and WxOrder numbers for its day.
                            result.ZjOrder.List.Add(resultItem);
                            result.WxOrder.List.Add(resultItem);
                        }
                        // Unlike OrderStatistics, this result is never cached, so each call
                        // queries the database again.
                        response.Body = result;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the lookup, queries or aggregation ends here; Body stays unset
                // and Meta reports SystemHandleException.
                LoggerHelper.Error(e.Message, e);
                meta.ErrorCode = ErrorCode.SystemHandleException.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SystemHandleException);
            }
            response.Meta = meta;
            return response;
        }
    }
}
