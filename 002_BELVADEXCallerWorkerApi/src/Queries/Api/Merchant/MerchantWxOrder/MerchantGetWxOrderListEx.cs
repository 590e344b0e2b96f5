/*
 * Builds one page of a merchant's WeChat shop orders, plus the refunds waiting on that page. The
 * merchant comes from the token's parent user. The shop is WxOrderMerchantId, or the merchant's
 * own id when it is 0. Staff accounts see only orders assigned to them. Owners can narrow the list
 * to one staff member or to a service type, matched directly or through its parent. Matching
 * orders load newest first and are paged in memory. Refunds are totalled only for the page's
 * orders, and each row names its top-level service type. Every outcome goes through
 * MerchantWxQuery.Reply, so error replies still carry a response body.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon;

namespace Queries.Api.Merchant.MerchantWxOrder
{
    /// <summary>
    /// 门店订单列表及统计：账号所属商户的微信订单（员工只看指派给自己的），新的在前，分页（i 页码，s 每页条数）；
    /// 可按员工（StaffId）和服务类型（ServiceTypeId，大类或小类）筛选；统计本页订单待处理的退款
    /// </summary>
    public class MerchantGetWxOrderListEx
    {
        /// <summary>
        /// Supplies ParentUserId to find the merchant, and ExType and UserId to apply the
        /// staff-only filter.
        /// </summary>
        private readonly AccountToken token;

        public MerchantGetWxOrderListEx(AccountToken token)
        {
            this.token = token;
        }

        /// <summary>门店（微信订单的商户）ID，0 为账号所属的商户</summary>
        public int WxOrderMerchantId { get; set; }

        public async Task<BaseResponse<MerchantOrderListResponse>> ExecuteAsync(JObject obj)
        {
            var body = new MerchantOrderListResponse();
            // The merchant is found through the token's parent user, so staff and owner accounts
            // resolve to the same merchant; a missing or deleted merchant ends with
            // MerchantNotExists.
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.UserId == token.ParentUserId);
            if (merchant == null)
            {
                return MerchantWxQuery.Reply(body, ErrorCode.MerchantNotExists);
            }
            // 0 means the merchant's own shop. For example, with merchant.Id 12 and
            // WxOrderMerchantId 0, shopId is 12.
            int shopId = WxOrderMerchantId == 0 ? merchant.Id : WxOrderMerchantId;
            // Both filters default to 0, which means no filter.
            int staffId = MerchantWxQuery.Int(obj, "StaffId", 0), serviceTypeId = MerchantWxQuery.Int(obj, "ServiceTypeId", 0);
            // A staff account always uses its own UserId and ignores StaffId. For an owner, a
            // StaffId outside this merchant resolves to -1 instead of null, so the filter still
            // applies rather than returning every order. With no StaffId, null turns the staff
            // filter off.
            int? staffUserId = token.ExType == AccountTypeEnum.Staff ? token.UserId
                : staffId > 0 ? Ioc.Kernel.Get<IWorkerRepository>().First(x => x.Id == staffId && x.MerchantId == merchant.Id)?.UserId ?? -1 : (int?)null;
            // ServiceType is included because both the parent-type filter and Row read it. All
            // matching orders are loaded before paging.
            var orders = await Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(x => x.ServiceType)
                .Where(x => x.ServiceProviderType == UserTypeEnum.Merchant && x.ServiceProviderId == merchant.UserId && x.WxOrderMerchantId == shopId && !x.MerchantDeleted
                    && (staffUserId == null || x.AssignedToWorker == staffUserId)
                    && (serviceTypeId == 0 || x.ServiceTypeId == serviceTypeId || x.ServiceType.ParentId == serviceTypeId))
                .OrderByDescending(x => x.CreateTime).ToListAsync();
            // The page defaults to 1 and the size to 10. With i = 2 and s = 10, orders 11 to 20
            // are kept. Skip treats a negative count as 0, so i = 0 also gives the first page.
            int index = MerchantWxQuery.Int(obj, "i", 1), size = MerchantWxQuery.Int(obj, "s", 10);
            orders = orders.Skip((index - 1) * size).Take(size).ToList();

            var ids = orders.Select(x => x.Id).ToList();
            // Only untreated, not-deleted refunds on normal orders are counted, and only for the
            // orders on this page, not the whole list.
            var refunds = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>().Find(x => !x.IsDelete && ids.Contains(x.OrderId ?? Guid.Empty)
                && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Untreated && x.OrderType == OrderTypeEnum.Normal);
            // An empty page gives 0 refunds and an amount of 0.
            body.refund = new MerchantOrderRefundData { partnumber = refunds.Count, partamount = refunds.Sum(x => x.RefundAmount) };
            var serviceTypes = Ioc.Kernel.Get<IServiceTypeRepository>().Find(x => x.ParentId == 0);
            // The root is the order's own type if it is top-level, otherwise its parent. An order
            // of sub-type 31 under type 3 shows type 3, and an order with no loaded type gets a
            // null root.
            body.list = orders.Select(x => Row(x, serviceTypes.FirstOrDefault(y => y.Id == x.ServiceType?.Id || y.Id == x.ServiceType?.ParentId))).ToList();
            return MerchantWxQuery.Reply(body, ErrorCode.Success);
        }

        /// <summary>
        /// Formats one order row. The amount always has two decimals, so 25 becomes "25.00".
        /// checked_time falls back to the creation time when the order has not been accepted.
        /// Without a root type, the name is null and the id is 0.
        /// </summary>
        private static MerchantOrderListResponseData Row(ServiceOrder order, ServiceType root)
        {
            return new MerchantOrderListResponseData
            {
                id = order.Id.ToString(),
                status = ((int)order.Status).ToString(),
                create_time = order.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                amount = order.OrderAmount.ToString("0.00"),
                order_type = order.Status.GetDescriptionFromEnumValue(),
                checked_time = (order.AcceptTime ?? order.CreateTime).ToString("yyyy-MM-dd HH:mm:ss"),
                service_type_name = root?.Name,
                service_type_id = root?.Id ?? 0
            };
        }
    }
}
