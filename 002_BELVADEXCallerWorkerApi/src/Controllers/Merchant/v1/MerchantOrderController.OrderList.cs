/*
 * Builds a merchant's order list from a dynamic JSON body: it checks the token, filters the
 * merchant's orders by a status code, and can return one page of them. Each order is paired with a
 * non-deleted service property for its service type and turned into a MerchantOrderResponse.
 * Errors come back in Meta; when an exception is thrown, Body is left unset.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Repository.NewService;
using Ninject;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// 订单列表
        /// </summary>
        public async System.Threading.Tasks.Task<BaseResponse<MerchantOrderListResponse>> Post([FromBody]dynamic dic)
        {
            var response = new BaseResponse<MerchantOrderListResponse>();

            // A null body fails here because the token and other fields can only be read from it.
            if (dic == null)
            {
                response.Meta = new Meta()
                {
                    ErrorCode = ErrorCode.EmptyRequest.GetHashCode().ToString(),
                    ErrorMsg = ErrorCode.EmptyRequest.GetDescriptionFromEnumValue()
                };

                return response;
            }

            var request = dic;
            // rsHelper starts as Success and is handed by ref to VerifyToken, so any error code
            // set there is what the caller receives.
            var rsHelper = new Meta()
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue()
            };

            try
            {
                // Fields are read through dynamic, so a missing field gives null here rather than
                // throwing.
                string tokenValue = request.Token?.ToString();
                string orderStatusValue = request.OrderStatus?.ToString();
                string pagingValue = request.IsEnablePaging?.ToString();
                string pageIndexValue = request.PageIndex?.ToString();
                string pageSizeValue = request.PageSize?.ToString();

                if (string.IsNullOrWhiteSpace(tokenValue))
                {
                    rsHelper.ErrorCode = ((int)ErrorCode.UNConnectedNetwork).ToString();
                    rsHelper.ErrorMsg = ErrorCode.UNConnectedNetwork.GetDescriptionFromEnumValue();

                    response.Meta = rsHelper;

                    return response;
                }

                // When VerifyToken returns null, whatever rsHelper then holds is returned as Meta.
                IToken token = new Helper().VerifyToken(tokenValue, ref rsHelper);
                if (token == null)
                {
                    response.Meta = rsHelper;

                    return response;
                }

                // A missing or non-numeric status is rejected, but any other integer gets past
                // this check. Values other than 10 or 20 match no switch case and so list all
                // statuses, as 0 does.
                if (string.IsNullOrEmpty(orderStatusValue) || !int.TryParse(orderStatusValue, out var orderStatus))
                {
                    rsHelper.ErrorCode = ((int)ErrorCode.EmptyRequest).ToString();
                    rsHelper.ErrorMsg = string.Format("{0}参数不正确；10：待接单，20：待确定，0：全部", request.OrderStatus);
                    response.Meta = rsHelper;
                    return response;
                }
                // Paging is on only when IsEnablePaging is exactly "1". Anything else returns
                // every matching order.
                bool paging = pagingValue == "1";
                var headerVersion = HeaderHelper.GetHeaderValue(System.Web.HttpContext.Current, "zjsh_version");
                // Dots are removed and the digits read as one number, so "1.2.3" becomes 123. A
                // missing header gives 100. A non-numeric header makes int.Parse throw, which the
                // catch block reports as SystemError.
                int userVersion = string.IsNullOrEmpty(headerVersion) ? 100 : int.Parse(headerVersion.Replace(".", ""));

                var body = new MerchantOrderListResponse();

                // Only orders handled by this user as a merchant are kept, excluding
                // WaitForAccept, orders the merchant deleted, and orders with a nonzero
                // WxOrderMerchantId. The Includes load the navigation properties, presumably for
                // MerchantOrderResponse.
                var query = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent).Include(o => o.Client).Include(o => o.Coupon).Include(o => o.Evaluation).Include(o => o.PaymentRecord).Include(o => o.PaymentRecord.Payments).Include(o => o.Refunds).Include(o => o.Notes).Include(o => o.ServiceType).Include(o => o.Pictures).Include(o => o.OperatingRecords).Where(
                        x =>
                            x.ServiceProviderId == token.UserId && x.ServiceProviderType == UserTypeEnum.Merchant &&
                            x.Status != OrderStatusEnum.WaitForAccept && !x.MerchantDeleted && x.WxOrderMerchantId == 0);
                switch (orderStatus)
                {
                    case 0:
                        //0：全部
                        break;
                    case 10:
                        //10：待接单
                        query = query.Where(x => x.Status == OrderStatusEnum.MerchantSendOrder);
                        break;
                    case 20:
                        //20：待确定
                        var statusList = new List<OrderStatusEnum>()
                        {
                            OrderStatusEnum.WaitForConfirm,
                            OrderStatusEnum.WaitForConnection,
                            OrderStatusEnum.WaitForService,
                        };
                        query = query.Where(x => statusList.Contains(x.Status));
                        break;
                }
                // The sort must come before Skip, because Entity Framework's Skip needs an ordered
                // query. Newest orders come first.
                query = query.OrderByDescending(x => x.CreateTime);

                if (paging)
                {
                    //可翻页
                    if (string.IsNullOrEmpty(pageIndexValue) || !int.TryParse(pageIndexValue, out var pageNumber))
                    {
                        pageNumber = 1;
                    }

                    if (string.IsNullOrEmpty(pageSizeValue) || !int.TryParse(pageSizeValue, out var pageSize))
                    {
                        pageSize = 10;
                    }

                    // Example: PageIndex 3 with PageSize 10 skips 20 rows and takes rows 21 to 30.
                    query = query.Skip((pageNumber - 1) * pageSize).Take(pageSize);
                }

                // Any() runs its own database query, and the foreach below runs the query again to
                // load the orders.
                if (query != null && query.Any())
                {
                    var servicePropertyQuery = Ioc.Kernel.Get<IServicePropertyRepository>().All.Include(x => x.ServiceProduct).Include(x => x.ServicePropertyPrices).Where(x => !x.IsDelete);

                    // Orders skipped below are dropped after paging, so a page can hold fewer than
                    // pageSize entries.
                    foreach (var order in query)
                    {
                        if (order == null)
                        {
                            continue;
                        }

                        if (order.ServiceType == null)
                        {
                            continue;
                        }
                        // Only the first non-deleted property for the order's service type is
                        // used.
                        var property = servicePropertyQuery.FirstOrDefault(x => x.ServiceTypeId == order.ServiceType.Id);
                        if (property == null)
                        {
                            continue;
                        }

                        // Refunds are queried again by order id, replacing the collection that the
                        // Include loaded.
                        order.Refunds =
                            Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>()
                                .Find(o => o.Order.Id == order.Id)
                                .ToList();

                        body.OrderList.Add(new MerchantOrderResponse(order, property, userVersion));
                    }
                }

                response.Body = body;
            }
            catch (Exception ex)
            {
                // After an exception only Meta is set. Orders added to body before the failure are
                // not returned.
                LoggerHelper.Error(ex.Message, ex);
                rsHelper.ErrorCode = ErrorCode.SystemError.GetHashCode().ToString();
                rsHelper.ErrorMsg = ErrorCode.SystemError.GetDescriptionFromEnumValue();
            }

            // Success and caught-exception paths both end here, and Meta holds Success unless the
            // catch block changed it.
            response.Meta = rsHelper;
            return response;
        }
    }
}
