/*
 * Builds one page of a merchant's settlement statistics. It finds the undeleted merchant for the
 * user id and loads the settled rows in the date window through MerchantWxQuery.SettlementsAsync.
 * It then narrows them by order_type and fills counts, income and the paged list into the
 * response. The totals are taken over the whole filtered list before paging, so OrderCount,
 * OrderIncome and ListCount stay the same for every i and s.
 */
using System.Linq;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon.MethodExtension;

namespace Queries.Api.Merchant.MerchantWxOrder
{
    /// <summary>
    /// 门店订单统计列表：时间段内（start_date 到 end_date，默认近7天）的结算记录，新的在前，分页（i 页码，s 每页条数）；
    /// order_type 0 只要平台订单，1 只要微信订单；员工只看指派给自己的订单
    /// </summary>
    public class MerchantOrderStatisticsList
    {
        private readonly AccountToken token;
        private readonly int userId;

        /// <param name="token">登录令牌</param>
        /// <param name="userId">商户的 UserId</param>
        public MerchantOrderStatisticsList(AccountToken token, int userId)
        {
            this.token = token;
            this.userId = userId;
        }

        public async Task<WebApiCommon.BaseResponse<MerchantOrderStatisticsListResponse>> ExecuteAsync(JObject obj)
        {
            var body = new MerchantOrderStatisticsListResponse();
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.UserId == userId);
            if (merchant == null)
            {
                return MerchantWxQuery.Reply(body, ErrorCode.MerchantNotExists);
            }
            // A staff token passes its own user id, so only orders assigned to that staff user
            // come back; any other account type passes null and sees every order.
            var settlements = await MerchantWxQuery.SettlementsAsync(userId, token.ExType == AccountTypeEnum.Staff ? token.UserId : (int?)null, obj);
            int orderType = MerchantWxQuery.Int(obj, "order_type", -1);
            // A missing order_type, or any value other than 0 or 1, keeps every row; 0 keeps
            // orders whose WxOrderMerchantId is 0, and 1 keeps those whose WxOrderMerchantId
            // equals this merchant's Id.
            settlements = settlements.Where(x => orderType != 0 && orderType != 1 || x.Order.WxOrderMerchantId == (orderType == 0 ? 0 : merchant.Id)).ToList();
            // Counts distinct orders, while ListCount counts settlement rows, so an order with two
            // settlements adds 1 here and 2 there.
            body.OrderCount = settlements.Select(x => x.Order.Id).Distinct().Count().ToString();
            body.OrderIncome = MerchantWxQuery.Income(settlements).ToAppDisplay();
            body.ListCount = settlements.Count.ToString();
            int index = MerchantWxQuery.Int(obj, "i", 1), size = MerchantWxQuery.Int(obj, "s", 10);
            // Pages are 1-based: i=2, s=10 skips the first 10 rows and takes the next 10.
            body.Orders = settlements.Skip((index - 1) * size).Take(size).Select(x => new BELVADEX.Caller.WorkerApi.Models.Merchants.Orders.MerchantOrderStatisticsList(x)).ToList();
            return MerchantWxQuery.Reply(body, ErrorCode.Success);
        }
    }
}
