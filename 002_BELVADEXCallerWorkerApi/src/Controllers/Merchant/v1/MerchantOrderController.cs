/*
 * Serves two merchant order endpoints: a paged order list and a cancel request that is always
 * refused. The list call checks the token first, then turns the request's status code into an
 * order status. It loads one page of the merchant's orders and builds a response item for each,
 * with status text, services, add-on items, building and notes. One EntityData instance per
 * request serves the order query, every per-order lookup and the final count. The page and its
 * counts are then mapped into the response type.
 */
using Newtonsoft.Json.Linq;
using ProcessorTaolifeSync;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using DomainModel.Aggregate.OrderAggregate;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Enum;
using WebApiCommon.PushFilter;
using System.Linq;
using DomainModel.Aggregate.NewServiceAggregate;
using BELVADEX.Caller.WorkerApi.Mapper;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.Data.Merchants;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 订单接单
    /// </summary>
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// Static, so every request on every thread writes its log lines through this one instance.
        /// </summary>
        private static Timer timer = new Timer();
        /// <summary>
        /// 订单列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantOrderListResponse>> GetOrderListEx(JObject obj)
        {
            // Meta is created up front so the auth failure path below can fill in its error code
            // and message.
            var result = new BaseResponse<MerchantOrderListResponse>();
            result.Meta = new Meta();
            // Builds a copy of the request with the token property left out, so the token is not
            // written to the log.
            MerchantOrderController.timer.LogInfo("传入参数==>>" + new JObject(obj.Properties().Where(pr => pr.Name != "token")).ToString(), "MerchantOrderController_GetOrderListEx", ConfigKeyItems.OrderOpen);
            // A missing token is passed on as an empty string; a null result from GetToken returns
            // an auth error carrying SecurityAgent.LastError.
            string info = obj["token"] == null ? "" : obj["token"].ToString();
            var token = SecurityAgent.GetToken(info);
            if (token == null)
            {
                result.Meta.ErrorCode = ErrorCode.Auth.GetHashCode().ToString();
                result.Meta.ErrorMsg = SecurityAgent.LastError;
                return result;
            }

            // Defaults are status "-1", page 1 and page size 10; a page value that is not an
            // integer makes int.Parse throw.
            string orderStatus = obj["order_status"] == null ? "-1" : obj["order_status"].ToString();
            int pageNumber = obj["page_number"] == null ? 1 : int.Parse(obj["page_number"].ToString());
            int pageSize = obj["page_size"] == null ? 10 : int.Parse(obj["page_size"].ToString());
            // Starts at -1, and only the codes "-1" to "5" replace it. A missing status becomes
            // "-1" and so maps to PendingAssign; an unknown code such as "6" leaves -1 for both
            // the list and the count queries.
            int orderStatus2 = -1;
            //待分配订单
            if (orderStatus == "-1")
            {
                orderStatus2 = ((int)OrderStatusEnum.PendingAssign);
            }
            //待上门订单
            if (orderStatus == "0")
            {
                orderStatus2 = ((int)OrderStatusEnum.Assigned);
            }
            //已完成订单
            if (orderStatus == "1")
            {
                orderStatus2 = ((int)OrderStatusEnum.Finished);
            }
            //已取消订单
            if (orderStatus == "2")
            {
                orderStatus2 = ((int)OrderStatusEnum.Cancelled);
            }
            //上门订单
            if (orderStatus == "3")
            {
                orderStatus2 = ((int)OrderStatusEnum.Worker);
            }
            //超时已处理订单
            if (orderStatus == "4")
            {
                orderStatus2 = ((int)OrderStatusEnum.DealWith);
            }
            //超时未处理订单
            if (orderStatus == "5")
            {
                orderStatus2 = ((int)OrderStatusEnum.NoDealWith);
            }
            var db = new BELVADEX.Caller.Data.Merchants.EntityData();
            // Fetches only the requested page for the token's merchant and the mapped status.
            var query = db.GetMerchantOrderList(token.Merchant.ID, pageSize, pageNumber, orderStatus2);
            var list = new List<MerchantOrderRequest>();
            foreach (var order in query)
            {
                MerchantOrderController.timer.LogInfo("订单编号为：" + order.Number, "MerchantOrderController_GetOrderListEx", ConfigKeyItems.OrderOpen);
                if (order == null)
                {
                    MerchantOrderController.timer.LogInfo("订单编号为：" + order.Number + " 订单为空，跳出");
                    continue;
                }
                var x = new MerchantOrderRequest();
                MerchantOrderController.timer.LogInfo("订单编号为：" + order.Number + "状态信息——————》" + order.GetStatusDescription());
                // Used only in the merchant-cancelled branch, where its ParentID chooses between
                // two client status codes.
                var merchant2 = db.Merchants.FirstOrDefault(m => m.ID == order.MerchantID);
                // Cancelled orders get client codes from CancelResult: no result gives "",
                // merchant gives "10" with no parent merchant or "9" with one, user gives "2",
                // system gives "4". Any other value, and every non-cancelled order, uses the
                // status's hash code and GetStatusDescription.
                if (order.Status == OrderStatusEnum.Cancelled)
                {
                    if (order.CancelResult == null)
                    {
                        x.Status = "";
                        x.OrderStatusDescription = "已取消";
                    }
                    else if (order.CancelResult == CancelByEnum.Merchant)
                    {
                        if (merchant2.ParentID == null)
                        {
                            x.OrderStatusDescription = "阿姨忙，已取消";
                            x.Status = "10";
                        }
                        else
                        {
                            x.OrderStatusDescription = "阿姨忙，已取消";
                            x.Status = "9";
                        }
                    }
                    else if (order.CancelResult == CancelByEnum.User)
                    {
                        x.OrderStatusDescription = "客户取消";
                        x.Status = "2";
                    }
                    else if (order.CancelResult == CancelByEnum.System)
                    {
                        x.OrderStatusDescription = "客户取消";
                        x.Status = "4";
                    }
                    else
                    {
                        x.OrderStatusDescription = order.GetStatusDescription();
                        x.Status = order.Status.GetHashCode().ToString();
                    }
                }
                else
                {
                    x.OrderStatusDescription = order.GetStatusDescription();
                    x.Status = order.Status.GetHashCode().ToString();
                }
                // Runs after the block above and overwrites its description: a worker-finished
                // order shows the name of the merchant found by WorkerMasterID, or a generic text
                // when none is found.
                if (order.Status == OrderStatusEnum.WorkerFinished)
                {
                    var merchant = db.Merchants.FirstOrDefault(m => m.ID == order.WorkerMasterID);
                    if (merchant != null)
                    {
                        x.OrderStatusDescription = merchant.Name + "师傅已上门";
                    }
                    else
                    {
                        x.OrderStatusDescription = "已上门";
                    }
                }

                x.CreateTime = order.CreateTime;
                MerchantOrderController.timer.LogInfo("订单编号为：" + order.Number + "报价金额 QuotedPrice==》" + order.QuotedPrice);
                // QuotedPrice is only logged; the amount shown is TotalAmount, or 0 when it is
                // null.
                x.Amount = order.TotalAmount ?? 0.00M;
                var orderservices = new List<OrderService>();
                foreach (var orderservice in order.Services)
                {
                    var orderserviceinfo = new OrderService();
                    orderserviceinfo.ServiceName = orderservice.Name;
                    orderserviceinfo.Quantity = orderservice.Quantity;
                    orderserviceinfo.ServiceId = orderservice.MasterServiceID;
                    var oi = new List<OrderDetail>();
                    // A service with no add-on items still appears in the list, with an empty
                    // detail list.
                    if (orderservice.AdditionalItems == null)
                    {
                        orderserviceinfo.OrderDetail = oi;
                        orderservices.Add(orderserviceinfo);
                        continue;
                    }
                    // AdditionalItems is a comma-separated list of "id|..." entries, and only the
                    // part before '|' is read. For "12|a,-1|b" the "-1" entry is skipped, and one
                    // detail is built from ServiceProperty row 12. A first part that is not an
                    // integer makes int.Parse throw.
                    var lists = orderservice.AdditionalItems.Split(new char[] { ',' });
                    MerchantOrderController.timer.LogInfo("增项名称为=========" + lists, "MerchantOrderController_GetOrderListEx", ConfigKeyItems.OrderOpen);
                    foreach (var item in lists)
                    {
                        MerchantOrderController.timer.LogInfo("增项名称为========-" + item, "MerchantOrderController_GetOrderListEx", ConfigKeyItems.OrderOpen);
                        var additemrul = item.Split(new char[] { '|' });
                        if (additemrul[0] == "-1")
                        {
                            continue;
                        }
                        // A parameterized query for the single ServicePropertys row with that id.
                        var c1 = db.Database.SqlQuery<ServiceProperty>("select * from [ServicePropertys] where id = @id", new object[] { new System.Data.SqlClient.SqlParameter("id", int.Parse(additemrul[0])) }).FirstOrDefault();
                        var orderd = new OrderDetail();
                        orderd.ConverterOrderInfo(c1);
                        oi.Add(orderd);
                    }

                    orderserviceinfo.OrderDetail = oi;

                    orderservices.Add(orderserviceinfo);
                }
                x.ID = order.ID;
                // Reads the order's merchant row again through raw SQL only to get
                // MasterMerchantID for M_ID.
                var c = db.Database.SqlQuery<MerchantRecord>("select * from [Merchants] where id = @id", new object[] { new System.Data.SqlClient.SqlParameter("id", order.MerchantID) }).FirstOrDefault();
                x.M_ID = c.MasterMerchantID;
                x.OrderNumber = order.Number;
                x.ContactUser = order.LinkName;
                x.OrderServices = orderservices;
                x.Address = order.LinkAddress;
                x.Colleague = order.SalesPersonName;
                // When the building is found, LinkAddress becomes the address plus "-" and the
                // building name. When it is not found, LinkAddress and BuildingName stay unset,
                // while Address always holds the plain address.
                var building = new BELVADEX.Caller.Data.Collections.BuildingCollection().GetBuildingByID(order.LinkAddressBuildingID);
                if (building != null)
                {
                    x.LinkAddress = order.LinkAddress + "-" + building.Name;
                    x.BuildingName = building.Name;
                }
                x.LinkPhone = order.LinkPhone;
                x.Remark = order.Remark;
                x.ServiceTime = order.ServiceTime;
                x.OrderNoteList = new List<MerchantOrderNoteResponse>();
                // Each note gets its author name from the Merchants row whose id is the note's
                // OperatorID; a missing row gives an empty name.
                if (order.OrderNoteList != null)
                {
                    foreach (var item in order.OrderNoteList)
                    {
                        var merchantOrderNoteResponse = new MerchantOrderNoteResponse();
                        merchantOrderNoteResponse.Content = item.Content;
                        merchantOrderNoteResponse.CreateTime = item.CreateTime;
                        merchantOrderNoteResponse.Id = item.ID;
                        var merchantInfo = db.Database.SqlQuery<MerchantRecord>("select * from [Merchants] where id = @id", new object[] { new System.Data.SqlClient.SqlParameter("id", item.OperatorID) }).FirstOrDefault();
                        merchantOrderNoteResponse.Name = merchantInfo?.Name ?? "";
                        x.OrderNoteList.Add(merchantOrderNoteResponse);
                    }

                }
                x.BuildingID = order.LinkAddressBuildingID;
                list.Add(x);
            }

            // Counts use the same merchant and status as the page query, so the totals match the
            // list's filter. Pagination gets the page items, the page number, the total count and
            // the per-status counts, and the mapper turns this into the response.
            var orderCounts = db.GetOrderListCount(token.Merchant.ID, orderStatus2);
            var p = new Pagination<MerchantOrderRequest>(list, pageNumber, orderCounts.Count, orderCounts.StatusCount);
            result.Result = MapperProvider.Mapper.Map<MerchantOrderListResponse>(p);
            result.Meta.ErrorCode = ErrorCode.Successful.GetHashCode().ToString();
            result.Meta.ErrorMsg = "成功";
            return result;
        }

        /// <summary>
        /// Never reads the request and never changes an order. It always returns OperationFailed
        /// with a fixed message that the order cannot be cancelled and the user should contact
        /// support.
        /// </summary>
        [HttpPost]
        public async Task<BaseResponse<object>> MerchantCancelOrder(JObject obj)
        {
            var result = new BaseResponse<object>();
            result.Meta = new Meta
            {
                ErrorCode = ErrorCode.OperationFailed.GetHashCode().ToString(),
                ErrorMsg = "抱歉，您主动已接单，不能随意取消，如有需要请联系客服400-000-0000"
            };
            return result;
        }
    }
}
