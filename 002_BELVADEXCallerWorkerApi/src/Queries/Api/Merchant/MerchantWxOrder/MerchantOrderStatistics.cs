/*
 * Counts the orders and the income from a merchant's settlements, split into platform orders and
 * orders of the merchant's WeChat shop. A merchant login passes the merchant's UserId in
 * WxOrderMerchantId. A staff login leaves that at 0 and passes the worker id in AccountId, and the
 * worker's merchant is then used while the settlements are limited to the worker. The settlements
 * come from MerchantWxQuery.SettlementsAsync with the request, and each group's orders are counted
 * once per distinct order.
 */
using System.Linq;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon.MethodExtension;

namespace Queries.Api.Merchant.MerchantWxOrder
{
    /// <summary>
    /// 门店订单统计：时间段内（start_date 到 end_date，默认近7天）结算的平台订单与微信订单的单数和收入
    /// </summary>
    public class MerchantOrderStatistics
    {
        /// <summary>商户登录时：商户的 UserId</summary>
        public int WxOrderMerchantId { get; set; }

        /// <summary>员工登录时：员工（师傅）ID，只统计指派给他的订单</summary>
        public int AccountId { get; set; }

        public async Task<WebApiCommon.BaseResponse<MerchantOrderStatisticsResponse>> ExecuteAsync(JObject obj)
        {
            // A positive WxOrderMerchantId means a merchant login, so no staff lookup happens.
            // Otherwise the worker must be not deleted and must belong to some merchant.
            var staff = WxOrderMerchantId > 0 ? null : Ioc.Kernel.Get<IWorkerRepository>().First(x => x.Id == AccountId && !x.IsDelete && x.MerchantId != null);
            // The merchant is matched by UserId for a merchant login, and by the worker's
            // MerchantId for a staff login.
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && (staff == null ? x.UserId == WxOrderMerchantId : x.Id == staff.MerchantId));
            var body = new MerchantOrderStatisticsResponse();
            if (merchant == null)
            {
                return MerchantWxQuery.Reply(body, ErrorCode.MerchantNotExists);
            }
            // The request object is passed through unchanged. A staff login also passes the
            // worker's UserId, so only that worker's settlements come back.
            var settlements = await MerchantWxQuery.SettlementsAsync(merchant.UserId, staff?.UserId, obj);
            // A WxOrderMerchantId of 0 marks a platform order, and this merchant's shop id marks
            // its WeChat orders. Settlements on other shops' orders fall into neither group.
            var own = settlements.Where(x => x.Order.WxOrderMerchantId == 0).ToList();
            var wx = settlements.Where(x => x.Order.WxOrderMerchantId == merchant.Id).ToList();
            // Order ids are made distinct because one order can have several settlements. For
            // example, 3 settlements on 2 orders give "2".
            body.ZjOrder = new MerchantZjOrderStatistics { OrderCount = own.Select(x => x.Order.Id).Distinct().Count().ToString(), OrderIncome = MerchantWxQuery.Income(own).ToAppDisplay() };
            body.WxOrder = new MerchantWxOrderStatistics { OrderCount = wx.Select(x => x.Order.Id).Distinct().Count().ToString(), OrderIncome = MerchantWxQuery.Income(wx).ToAppDisplay() };
            return MerchantWxQuery.Reply(body, ErrorCode.Success);
        }
    }
}
