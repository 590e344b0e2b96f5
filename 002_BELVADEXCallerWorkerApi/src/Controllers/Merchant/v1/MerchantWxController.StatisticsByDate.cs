/*
 * Builds a merchant's settled-order statistics for a date range, served through a short-lived
 * Redis cache. The request is checked field by field: token, order type, start date and end date,
 * with the first failure returned at once in the response meta. On a cache miss, it loads the
 * active, settled-in merchant for the token's user and fetches that user's settled, non-zero
 * settlements in the range. It then filters them by order type, computes totals, optionally pages
 * the list, and caches the body for ten seconds before returning it.
 */
#region

using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using WebApiCommon;
using WebApiCommon.MethodExtension;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Json;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;

#endregion

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户api对外接口
    /// </summary>
    public partial class MerchantWxController : ApiController
    {
        #region 商户订单统计

        /// <summary>
        /// Takes a dynamic JSON body, so each field is read with ToString and may be null when the
        /// key is absent.
        /// </summary>
        public async Task<BaseResponse<MerchantOrderStatisticsListResponse>> OrderStatisticsListByDate(dynamic obj)
        {
            var response = new BaseResponse<MerchantOrderStatisticsListResponse>();
            if (obj == null)
            {
                response.Meta = new Meta { ErrorCode = ErrorCode.参数为空.GetHashCode().ToString(), ErrorMsg = ErrorCode.参数为空.GetDescriptionFromEnumValue() };
                return response;
            }

            var data = obj;
            // Starts as success and is overwritten by each failing check, so whatever meta holds
            // at the end is what the caller sees.
            var meta = new Meta { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue() };

            try
            {
                string Token = data.Token?.ToString();
                string MerchantOrderType = data.MerchantOrderType?.ToString();
                string StartDate = data.StartDate?.ToString();
                string EndDate = data.EndDate?.ToString();
                string IsEnablePaging = data.IsEnablePaging?.ToString();
                string PageIndex = data.PageIndex?.ToString();
                string PageSize = data.PageSize?.ToString();

                if (string.IsNullOrWhiteSpace(Token))
                {
                    meta.ErrorCode = ErrorCode.Token为空.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.Token为空.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // VerifyToken fills meta through the ref argument when it fails, so a null result
                // is returned with that meta unchanged.
                var token = (new Helper()).VerifyToken(Token, ref meta);
                if (token == null)
                {
                    response.Meta = meta;
                    return response;
                }
                // Any integer passes here, but only 0 and 1 select a filter below; other values
                // keep every settlement.
                if (string.IsNullOrEmpty(MerchantOrderType) || !int.TryParse(MerchantOrderType, out int _MerchantOrderType))
                {
                    meta.ErrorCode = ErrorCode.参数为空.GetHashCode().ToString();
                    meta.ErrorMsg = "MerchantOrderType参数不正确；商户订单类型，0：助家订单，1：微信订单";
                    response.Meta = meta;
                    return response;
                }

                if (string.IsNullOrEmpty(StartDate) || !DateTime.TryParse(StartDate, out DateTime _StartDate))
                {
                    meta.ErrorCode = ErrorCode.参数为空.GetHashCode().ToString();
                    meta.ErrorMsg = "StartDate参数不正确；";
                    response.Meta = meta;
                    return response;
                }
                if (string.IsNullOrEmpty(EndDate) || !DateTime.TryParse(EndDate, out DateTime _EndDate))
                {
                    meta.ErrorCode = ErrorCode.参数为空.GetHashCode().ToString();
                    meta.ErrorMsg = "EndDate参数不正确；";
                    response.Meta = meta;
                    return response;
                }
                // Extends the end to the last second of its day, so an EndDate at 14:00 becomes
                // 23:59:59 that day and the range includes the whole end date.
                _EndDate = _EndDate.Date.AddDays(1).AddSeconds(-1);

                // Only the exact string "1" turns paging on; a missing value or any other text
                // means the full list.
                var _IsEnablePaging = IsEnablePaging == "1";  //是否启用分页 0、关闭 1、启动
                // The key carries the raw PageIndex and PageSize strings, so differently written
                // page values are cached separately even when they parse to the same numbers.
                var _Key = string.Format(_redis_key_merchantwx_merchant_order_statistics_list, token.UserId, _MerchantOrderType, _StartDate, _EndDate, _IsEnablePaging, PageIndex, PageSize);
                var _JsonData = RedisHelper.GetStringSync(_Key, ConfigService.IndexEx2DBNum); //读取已缓存的结果
                // A cached hit is wrapped with the current success meta and skips the merchant
                // lookup entirely.
                if (!string.IsNullOrEmpty(_JsonData))
                {
                    var _ResponseData = new BaseResponse<MerchantOrderStatisticsListResponse>()
                    {
                        Body = JsonUtility.Instance.ToObject<MerchantOrderStatisticsListResponse>(_JsonData)
                    };
                    _ResponseData.Meta = meta;
                    return _ResponseData;
                }
                // The merchant must be undeleted, enabled, accepting orders and in the settled-in
                // status; otherwise an unknown-merchant error is returned.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete
                                                            && x.IsEnable
                                                            && x.AllowAcceptOrder
                                                            && x.Status == MerchantStatus.已入驻
                                                            && x.UserId == token.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.商户不存在.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.商户不存在.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                var ret = new MerchantOrderStatisticsListResponse();
                // Loads all matching rows into memory, newest first, with their order and service
                // type. Only settled rows with a non-zero amount inside the widened date range are
                // kept.
                var _MerchantSettlements = await Ioc.Kernel.Get<IMerchantSettlementRepository>().All.Include(x => x.Order).Include(x => x.Order.ServiceType).Where(x => !x.IsDelete
                                                                                        && x.UserId == merchant.UserId
                                                                                        && x.Order != null
                                                                                        && x.SettlementAmount.HasValue && x.SettlementAmount.Value != 0
                                                                                        && x.TradeTime >= _StartDate && x.TradeTime <= _EndDate
                                                                                        && x.IsSettled).OrderByDescending(x => x.TradeTime).ToListAsync();
                if (_MerchantOrderType == 0)
                {
                    //助家订单
                    _MerchantSettlements = _MerchantSettlements.Where(x => x.Order.WxOrderMerchantId == 0).ToList();
                }
                else if (_MerchantOrderType == 1)
                {
                    //微信订单
                    _MerchantSettlements = _MerchantSettlements.Where(x => x.Order.WxOrderMerchantId == merchant.Id).ToList();
                }
                // Orders are counted distinctly while ListCount counts rows, so two settlements
                // for one order give OrderCount 1 and ListCount 2.
                ret.OrderCount = _MerchantSettlements.Select(x => x.Order.Id).Distinct().Count().ToString();
                // Entries flagged IsMinus subtract, so trade amounts of 100 and a minus-flagged 30
                // total 70.
                var _OrderIncome = _MerchantSettlements.Sum(x => (x.IsMinus ? -1 : 1) * x.TradeAmount);
                ret.OrderIncome = _OrderIncome.ToAppDisplay();
                // All three totals are taken before paging, so they describe the whole filtered
                // range, not just the returned page.
                ret.ListCount = _MerchantSettlements.Count.ToString();

                if (_IsEnablePaging) //分页形式返回
                {
                    // Unparseable or missing page values fall back to page 1 with 10 rows.
                    if (string.IsNullOrEmpty(PageIndex) || !int.TryParse(PageIndex, out int pageIndex))
                    {
                        pageIndex = 1;
                    }
                    if (string.IsNullOrEmpty(PageSize) || !int.TryParse(PageSize, out int pageSize))
                    {
                        pageSize = 10;
                    }
                    // Page 2 with size 10 skips 10 rows and takes the next 10. A page index of 0
                    // gives a negative skip, which Skip treats as zero.
                    _MerchantSettlements = _MerchantSettlements.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                }
                // Each remaining settlement is mapped into a list item through its constructor.
                foreach (var item in _MerchantSettlements)
                {
                    ret.Orders.Add(new MerchantOrderStatisticsList(item));
                }
                // Only successful results are cached; error responses return earlier or land in
                // the catch and never reach this line.
                RedisHelper.InsertStringSync(_Key, JsonUtility.Instance.ToJsonString(ret), TimeSpan.FromSeconds(10), ConfigService.IndexEx2DBNum); //10秒缓存
                response.Body = ret;
            }
            catch (Exception exp)
            {
                // Any exception is logged and reported as an unknown error, and no body is set.
                LoggerHelper.Error(exp.Message, exp);
                meta.ErrorCode = ErrorCode.未知错误.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.未知错误.GetDescriptionFromEnumValue();
            }
            // Reached on both success and exception, attaching the final meta to the response.
            response.Meta = meta;
            return response;
        }
        #endregion

    }
}
