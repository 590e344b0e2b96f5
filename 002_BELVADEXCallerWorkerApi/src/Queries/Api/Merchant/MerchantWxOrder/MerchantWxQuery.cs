/*
 * Shared helpers for the WeChat order queries. They read integer request parameters with defaults,
 * load a user's settled rows inside a date window, total their income, and wrap a body and
 * ErrorCode into a BaseResponse. SettlementsAsync is the only helper that touches the repository.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon;

namespace Queries.Api.Merchant.MerchantWxOrder
{
    /// <summary>
    /// 微信读单查询的公共部分：请求参数、时间段内的结算记录、应答
    /// </summary>
    internal static class MerchantWxQuery
    {
        public static int Int(JObject obj, string name, int value)
        {
            // A null object, a missing key and non-integer text all return the given default; "12"
            // returns 12.
            return int.TryParse(obj?[name]?.ToString(), out int parsed) ? parsed : value;
        }

        /// <summary>
        /// 结算记录：已结算、金额不为0、有订单，交易时间在 start_date 到 end_date（含当天；默认今天和之前6天），新的在前；
        /// staffUserId 有值时只取指派给该员工的订单
        /// </summary>
        public static async Task<List<MerchantSettlement>> SettlementsAsync(int userId, int? staffUserId, JObject obj)
        {
            // Without start_date the window starts six days before today, so with the default end
            // it spans seven days including today.
            DateTime start = DateTime.TryParse(obj?["start_date"]?.ToString(), out DateTime s) ? s.Date : DateTime.Now.Date.AddDays(-6);
            // The end becomes the last second of end_date's day, so rows traded at 23:59:59 on
            // that day are still included.
            DateTime end = (DateTime.TryParse(obj?["end_date"]?.ToString(), out DateTime e) ? e.Date : DateTime.Now.Date).AddDays(1).AddSeconds(-1);
            return await Ioc.Kernel.Get<IMerchantSettlementRepository>().All.Include(x => x.Order).Include(x => x.Order.ServiceType)
                .Where(x => !x.IsDelete && x.UserId == userId && x.Order != null && x.SettlementAmount.HasValue && x.SettlementAmount != 0 && x.IsSettled
                    && x.TradeTime >= start && x.TradeTime <= end && (staffUserId == null || x.Order.AssignedToWorker == staffUserId))
                .OrderByDescending(x => x.TradeTime).ToListAsync();
        }

        /// <summary>收入：支出记负</summary>
        public static decimal Income(IEnumerable<MerchantSettlement> settlements)
        {
            // Rows marked IsMinus subtract: 100 in and 30 minus gives 70. An empty list gives 0.
            return settlements.Sum(x => x.IsMinus ? -x.TradeAmount : x.TradeAmount);
        }

        public static BaseResponse<T> Reply<T>(T body, ErrorCode code)
        {
            var response = new BaseResponse<T> { Body = body };
            // The numeric value of the enum is stored as text, and the message comes from the
            // enum's description.
            response.Meta.ErrorCode = ((int)code).ToString();
            response.Meta.ErrorMsg = code.GetDescriptionFromEnumValue();
            return response;
        }
    }
}
