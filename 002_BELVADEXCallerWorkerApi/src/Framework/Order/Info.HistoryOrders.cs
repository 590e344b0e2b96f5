/*
 * Returns one page of a worker's finished orders. It first checks the token and the paging fields,
 * and on failure writes an error code and message into meta and returns null. It then queries the
 * token user's orders that are completed, expired or at or after the disputed status. The worker
 * record supplies the header counters and the merchant id passed into each OrderResponse.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using System;
using System.Data.Entity;
using System.Linq;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Order;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        /// <summary>
        /// 工单已完成完成工单列表
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="version"></param>
        /// <param name="meta"></param>
        /// <returns></returns>
        public OrderListResponse GetHistoryOrderList(dynamic obj, int version, ref Meta meta)
        {

            IToken token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
            if (token == null)
            {
                // Replaces any error the token check may have set with the not-logged-in code.
                meta.ErrorCode = ErrorCode.Worker_NouUserLogin.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.Worker_NouUserLogin.GetDescriptionFromEnumValue();
                return null;
            }
            if (obj.PageIndex == null || obj.PageSize == null)
            {
                meta.ErrorCode = ErrorCode.ParameterError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ParameterError.GetDescriptionFromEnumValue();
                return null;
            }
            // A page index of 0 or less becomes 1, while size is taken as given. For example,
            // PageIndex 0 with PageSize 10 gives page 1 and skips 0 rows.
            int page = Convert.ToInt32(obj.PageIndex) <= 0 ? 1 : Convert.ToInt32(obj.PageIndex);
            int size = Convert.ToInt32(obj.PageSize);
            // Matches any status numerically at or above DisputedOrders, plus Completed and
            // Expired.
            var ordersQuery = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(a => a.Client).Include(a => a.ServiceType).Include(a => a.Pictures).Include(a => a.Notes).Where(t => t.ServiceProviderId == token.UserId && (t.Status >= OrderStatus.DisputedOrders || t.Status == OrderStatus.Completed || t.Status == OrderStatus.Expired));
            //师傅信息
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(t => t.UserId == token.UserId);
            //客户端测返回数据
            var response = new OrderListResponse();
            response.AcceptCount = worker.OrderCount.ToString();
            // Counts all matching orders, not only the returned page.
            response.OrderCount = ordersQuery.Count().ToString();
            response.OrderTop = worker.OrderTop.ToString();
            // Sorts newest first. Page 3 with size 10 skips 20 rows and takes 10.
            var list = ordersQuery.OrderByDescending(a => a.CreateTime).Skip((page - 1) * size).Take(size).ToList();
            foreach (var item in list)
            {
                response.OrderList.Add(new OrderResponse(item, version, worker.MerchantId));
            }
            meta.ErrorCode = ErrorCode.Successful.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Successful.GetDescriptionFromEnumValue();
            return response;
        }
    }

}
