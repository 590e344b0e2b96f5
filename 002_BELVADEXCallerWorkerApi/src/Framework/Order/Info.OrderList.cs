/*
 * Builds the order list for the worker identified by a token. The token is checked first; on
 * failure a Token_Error code and description go into meta and null is returned. Otherwise the
 * worker's orders are loaded, optionally narrowed by a numeric Type, and combined with counters
 * from the worker record. Each kept order is wrapped in an OrderResponse with the request version
 * and the worker's MerchantId, and meta is set to Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DomainModel.Aggregate.OrderAggregate;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Models.Order;
using System.Data.Entity;
using DomainModel.Repository;
using BELVADEX.Caller.DI;
using DomainModel.Enum;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using Ninject;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    /// <summary>
    /// 获取订单
    /// </summary>
    public partial class Info
    {
        /// 获取订单
        public OrderListResponse GetOrderList(dynamic obj, int version, ref WebApiCommon.Meta meta)
        {
            Helper helper = new Helper();
            // A missing Token yields null here, which is passed on to VerifyToken as is.
            IToken token = helper.VerifyToken(obj.Token?.ToString(), ref meta);
            if (token == null)
            {
                // GetHashCode on an int-backed enum gives its numeric value, so the code is sent
                // as that number in text form.
                meta.ErrorCode = ErrorCode.Token_Error.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Token_Error);

                return null;
            }

            // Loads this worker's Appointed, Paid, Finished and Cancelled orders into memory with
            // client, service type and pictures, so the category filters below run over this list
            // and not in the database.
            List<ServiceOrder> order_list = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(a => a.Client).Include(a => a.ServiceType).Include(a => a.Pictures)
                .Where(t => t.ServiceProviderId == token.UserId && (t.Status == OrderStatusEnum.Appointed || t.Status == OrderStatusEnum.Paid || t.Status == OrderStatusEnum.Finished || t.Status == OrderStatusEnum.Cancelled)).ToList();
            // The Where calls below are deferred: they only narrow this in-memory sequence, and
            // run when the loop enumerates it.
            var query_order_list = order_list.AsEnumerable();

            if (obj.Type != null)
            {
                Int32 rType;
                // A non-numeric Type, or a number other than 1 to 4, leaves the list unfiltered.
                if (Int32.TryParse(obj.Type.ToString(),out rType))
                {
                    switch (rType)
                    {
                        case 1://已预约
                            query_order_list = query_order_list.Where(a => !a.IsPayOff && a.Status == OrderStatusEnum.Appointed);
                            break;
                        case 2://服务中
                            // This keeps every Appointed order whether paid off or not, so it
                            // includes all orders that case 1 keeps.
                            query_order_list = query_order_list.Where(a => a.Status == OrderStatusEnum.Appointed);
                            break;
                        case 3://已完成
                            // Only Finished orders with no Evaluation are kept.
                            query_order_list = query_order_list.Where(a => a.Evaluation == null && a.Status ==OrderStatusEnum.Finished);
                            break;
                        case 4://已取消
                            query_order_list = query_order_list.Where(a => a.Status == OrderStatusEnum.Cancelled);
                            break;
                    }
                }
                
            }
            //获取用户信息
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(t => t.UserId == token.UserId);

            OrderListResponse response = new OrderListResponse();
            response.AcceptCount = worker.OrderCount.ToString();
            // Counted before the Type filter: with 10 orders loaded and Type 4 keeping 2,
            // OrderCount is still "10".
            response.OrderCount = order_list.Count.ToString();
            response.OrderTop = worker.OrderTop.ToString();

            foreach (var item in query_order_list)
            {
                response.OrderList.Add(new OrderResponse(item, version, worker.MerchantId));
            }

            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);

            return response;
        }

    }
}
