/*
 * Builds the order list for the worker named by the request token. The token is checked, the
 * worker is loaded, and one of two base order queries is chosen by whether the worker has a
 * MerchantId. Version-dependent, user-dependent and status filters plus an ordering are then added
 * to that query. The total is counted, the list is optionally paged, and each order whose service
 * type has a non-deleted service property is mapped to an OrderResponse. Failures set error codes
 * in the ref meta and return null. Orders stay an IQueryable until Count and the foreach, so the
 * filters combine into the database query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Order;
using System.Data.Entity;
using DomainModel.Aggregate.CouponAggregate;
using DomainModel.Aggregate.EvaluationAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.OperatingRecordAggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Repository.NewService;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        /// <summary>
        /// 新的订单列表
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="version"></param>
        /// <param name="meta"></param>
        /// <returns></returns>
        public OrderListResponse GetOrderListEx(dynamic obj, int version, ref Meta meta)
        {
            // VerifyToken also gets meta by ref, but when it returns null the access-denied code
            // and message below overwrite whatever it set.
            IToken token = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
            if (token == null)
            {
                meta.ErrorCode = Convert.ToInt32(ErrorCode.R_2004_AccessDenied).ToString();
                meta.ErrorMsg = DomainModel.Enum.ErrorCode.R_2004_AccessDenied.GetDescriptionFromEnumValue();

                return null;
            }

            var WorkerService = Ioc.Kernel.Get<IWorkerRepository>();//获取Wokerservice

            string strOrderSort = obj.OrderStatus?.ToString();//订单状态
            string strIsPageFlag = obj.IsEnablePaging?.ToString();//是否分页
            string strPageIndex = obj.PageIndex?.ToString();//页码
            string strPageSize = obj.PageSize?.ToString();//每页显示多少条

            // 状态不传或者传值不正确故归为默认排序：按照创建时间倒序
            int orderStatus;
            // A missing or non-numeric status, such as "abc", falls back to 0, which skips status
            // filtering and sorts newest-created first.
            if (string.IsNullOrEmpty(strOrderSort) || !int.TryParse(strOrderSort, out orderStatus))
            {
                orderStatus = 0;
            }

            // Only the exact string "1" turns paging on; "true" or "2" leave it off, and every
            // matching order is returned.
            bool isPaging = strIsPageFlag == "1";

            //服务商信息
            DomainModel.Aggregate.Worker worker = WorkerService.First(t => t.UserId == token.UserId);
            // Without a worker record the method stops here with the select-unexisting-data error,
            // before any order query is built.
            if (worker == null)
            {
                meta.ErrorCode = Convert.ToInt32(ErrorCode.R_10_SelectUnExistsData).ToString();
                meta.ErrorMsg = DomainModel.Enum.ErrorCode.R_10_SelectUnExistsData.GetDescriptionFromEnumValue();

                return null;
            }

            //获取对应订单数据
            IQueryable<ServiceOrder> orders = null;
            // Both branches exclude WaitForMerchantAccept orders but key on different columns.
            // Merchant-linked workers match AssignedToWorker with provider type ServiceProvider;
            // other workers match ServiceProviderId with provider type Worker. The Include calls
            // load the related entities together with each order.
            if (worker.MerchantId != null)//找订单的AssignedToWorker = 对应服务商worker.UserId 并且 真正分配给服务商(MerchantWorkerDeleted == false) 
            {
                orders = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent).Include(o=>o.Client).Include(o=>o.Coupon).Include(o=>o.Evaluation)
                    .Include(o=>o.PaymentRecord).Include(o=>o.Refunds).Include(o=>o.Notes)
                    .Include(o=>o.ServiceType).Include(o => o.Pictures).Include(o=>o.OperatingRecords).Include(o => o.Activity)
                    .Where(t => t.AssignedToWorker == token.UserId && !t.MerchantWorkerDeleted // 指定给服务商接单服务商可直接接单
                        && t.ServiceProviderType == UserTypeEnum.ServiceProvider  //改单位订单
                        && t.Status != OrderStatusEnum.WaitForMerchantAccept);  //订单状态不能为待服务商结单

            }
            else//订单对应的serviceprovider = worker.UserId并且 对应订单serviceprovider 没被删除
            {
                orders = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent).Include(o => o.Client).Include(o => o.Coupon).Include(o => o.Evaluation)
                    .Include(o => o.PaymentRecord).Include(o => o.Refunds).Include(o=>o.Notes)
                    .Include(o => o.ServiceType).Include(o => o.Pictures).Include(o => o.OperatingRecords).Include(o => o.Activity)
                    .Where(t => t.ServiceProviderId == token.UserId &&  !t.WorkerDeleted
                        && t.ServiceProviderType == UserTypeEnum.Worker
                        && t.Status != OrderStatusEnum.WaitForMerchantAccept);//订单状态不能为待服务商结单
            }

            // 旧版本客户端对部分服务商过滤掉2017年以前已完成或已取消的订单
            if (version < 270)
            {
                // This filter applies only when the client version is below 270 and the token user
                // is in this list. It drops orders in statuses 30 to 50 whose start year is before
                // the cutoff. Orders without a start time are kept, because the HasValue test
                // makes the excluded condition false.
                int[] filterWorkerIds = {67108, 65940,48722,  56743,68015, 97636, 66584, 106226, 60201, 66865, 16852, 67818, 62179, 65394, 65843, 66204,
                                                 60098, 66070, 55814, 67381, 103969, 65440, 101822, 65947, 67070, 67797, 66005, 67330, 67359,122095};
                if (filterWorkerIds.Contains(token.UserId))
                {
                    orders = orders.Where(x => !(x.Status >= OrderStatusEnum.OrderStatus30 && x.Status <= OrderStatusEnum.OrderStatus50
                        && x.ServiceStartAt.HasValue && x.ServiceStartAt.Value.Year < 2017));
                }
            }

            //按条件排序
            if (orderStatus != 0)
            {
                // This date restriction for this one user runs only inside the status-filter
                // branch, so with orderStatus 0 that user's orders are not date-limited.
                if (worker.UserId == 141925)
                {
                    // Orders with no service start time would fail this check, and only orders
                    // starting from April 2018 onward pass.
                    orders = orders.Where(x => x.ServiceStartAt.Value.Year > 2018 || (x.ServiceStartAt.Value.Year == 2018 && x.ServiceStartAt.Value.Month > 3));
                }

                if (orderStatus == 20)
                {
                    // Status 20 groups statuses 18, 19 and 20, and from version 270 also 10. For
                    // example, version 269 matches only three statuses. The earliest
                    // ServiceStartAt is listed first.
                    var status = new List<OrderStatusEnum>() { OrderStatusEnum.OrderStatus18, OrderStatusEnum.OrderStatus19, OrderStatusEnum.OrderStatus20 };
                    if (version >= 270)
                    {
                        status.Add(OrderStatusEnum.OrderStatus10);
                    }
                    orders = orders.Where(x => status.Contains(x.Status));
                    
                    orders = orders.OrderBy(r => r.ServiceStartAt);
                }
                else if (orderStatus == 30)
                {
                    var status = new List<OrderStatusEnum>() { OrderStatusEnum.OrderStatus30, OrderStatusEnum.OrderStatus40, OrderStatusEnum.OrderStatus50 };
                    orders = orders.Where(x => status.Contains(x.Status));

                    // Status 30 groups statuses 30, 40 and 50, latest FinishTime first, with
                    // CancelTime breaking ties.
                    orders = orders.OrderByDescending(x => x.FinishTime).ThenByDescending(x => x.CancelTime);
                }
                else
                {
                    // Any other nonzero value is cast straight to the enum and compared as is,
                    // with no check that it is a defined member.
                    orders = orders.Where(x => x.Status == (OrderStatusEnum)orderStatus);
                    
                    orders = orders.OrderByDescending(r => r.CreateTime);
                }
            }
            else
            {
                orders = orders.OrderByDescending(c => c.CreateTime);
            }

            //返回数据
            var response = new OrderListResponse();
            // AcceptCount and OrderTop come from the worker record. OrderCount is taken after
            // every filter but before paging, so it is the full matching total.
            response.AcceptCount = worker.OrderCount.ToString(); //当前接单数
            response.OrderCount = orders.Count().ToString();//接单总数
            response.OrderTop = worker.OrderTop.ToString();//接单量
            //分页获取列表返回
            if (isPaging)
            {
                int pageIndex;
                // Page defaults are 1 and 10, and parsed values get no range check. For example,
                // PageIndex 3 with PageSize 10 skips 20 rows and takes 10.
                if (string.IsNullOrEmpty(strPageIndex) || !int.TryParse(strPageIndex, out pageIndex))
                {
                    pageIndex = 1;
                }
                int pageSize;
                if (string.IsNullOrEmpty(strPageSize) || !int.TryParse(strPageSize, out pageSize))
                {
                    pageSize = 10;
                }
                orders = orders.Skip((pageIndex - 1) * pageSize).Take(pageSize);
            }
            //获得列表数据
            var servicePropertes =
                            Ioc.Kernel.Get<IServicePropertyRepository>()
                            .All.Include(x => x.ServiceProduct).Include(x => x.ServicePropertyPrices)
                            .Where(x => !x.IsDelete);
            // Enumeration executes the order query. Orders lacking a service type or a matching
            // active property are skipped silently, so OrderList can hold fewer items than
            // pageSize or OrderCount.
            foreach (var order in orders)
            {
                if (order == null) continue;
                if (order.ServiceType == null) continue;

                var property = servicePropertes.FirstOrDefault(x => x.ServiceTypeId == order.ServiceType.Id);
                if (property == null) continue;

                    // The client version and the worker's MerchantId are passed on to the mapping
                    // with each order.
                    response.OrderList.Add(new OrderResponse(order, version, worker.MerchantId));
            }

            // Success is reported whenever the loop finishes, including when OrderList is empty.
            meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
            meta.ErrorMsg = DomainModel.Enum.ErrorCode.Success.GetDescriptionFromEnumValue();

            return response;
        }


    }
}
