/*
 * Exposes the worker-side order workflow over Web API: listing orders, reading details, accepting,
 * finishing, changing price, confirming offline payment and notifying the client. Most actions
 * follow one pattern: create an empty Meta, optionally turn the talmelix_version header into an
 * integer, and pass the JSON body to the shared Info object. Info reports errors by writing into
 * Meta, which is passed by ref. The action then wraps Meta and any result in a BaseResponse. The
 * cancel endpoints skip Info and return a fixed refusal. DeleteOrder and the two start actions
 * catch exceptions themselves, and DeleteOrder does its token, worker and order checks inline
 * before calling ServiceOrderProcessor.WorkerDelete.
 */
using Newtonsoft.Json.Linq;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web;
using WebApiCommon;
using WebApiCommon.PushFilter;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Order;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    public class OrderController : ApiController
    {
        #region 订单流程

        /// <summary>
        /// Every action in this controller delegates to this single Info instance, so list, detail
        /// and state-change logic lives there and the actions here only shape the HTTP response.
        /// </summary>
        private readonly BELVADEX.Caller.WorkerApi.Framework.Order.Info info = new BELVADEX.Caller.WorkerApi.Framework.Order.Info();

        /// <summary>
        /// 获取符合阿姨工种的订单列表
        /// </summary>
        /// <param name="obj">{"Token":"1", "OrderStatus":"ToBeTaken(可接订单)", "PageIndex":1,"PageLen":10}</param>
        [HttpPost]
        public BaseResponse<OrderListResponse> GetOrderList(JObject obj)
        {
            // Starts with a default Meta; Info.GetOrderList fills in the error code and message
            // through the ref parameter.
            Meta meta = new Meta();
            // Client app version header, dotted (for example "2.1.3"); Info uses the parsed number
            // to vary its output by client version.
            string str = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "talmelix_version");
            // Removes the dots and parses the rest, so "2.1.3" becomes 213 and a missing or empty
            // header becomes 0; any other non-numeric text makes int.Parse throw, and nothing in
            // this action catches it.
            int version = string.IsNullOrEmpty(str) ? 0 : int.Parse(str.Replace(".", ""));
            // Meta goes by ref so Info can report a failure while still returning a body, which
            // may be empty.
            OrderListResponse result =info.GetOrderList(obj, version, ref meta);
            BaseResponse<OrderListResponse> response = new BaseResponse<OrderListResponse>()
            {
                Meta = meta,
                Body = result,
            };
            return response;

        }

        /// <summary>
        /// 获取符合阿姨工种的订单列表Ex
        /// </summary>
        /// <param name="obj">{"Token":"1", "OrderStatus":"ToBeTaken(可接订单)", "PageIndex":1,"PageLen":10}</param>
        [HttpPost]
        public BaseResponse<OrderListResponse> GetOrderListEx(JObject obj)
        {
            Meta meta = new Meta();
            string str = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "talmelix_version");
            int version = string.IsNullOrEmpty(str) ? 0 : int.Parse(str.Replace(".", ""));
            // Same version parsing as GetOrderList; only the Info method called is different.
            OrderListResponse result =info.GetOrderListEx(obj, version, ref meta);
            BaseResponse<OrderListResponse> response = new BaseResponse<OrderListResponse>()
            {
                Meta = meta,
                Body = result,
            };
            return response;
        }

        /// <summary>
        /// 获取符合阿姨工种的历史订单列表
        /// </summary>
        /// <param name="obj">{"Token":"1", "OrderStatus":"ToBeTaken(可接订单)", "PageIndex":1,"PageLen":10}</param>
        [HttpPost]
        public BaseResponse<OrderListResponse> GetHistoryOrderList(JObject obj)
        {
            Meta meta = new Meta();
            string str = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "talmelix_version");
            int version = string.IsNullOrEmpty(str) ? 0 : int.Parse(str.Replace(".", ""));
            // History listing uses the same request shape and version handling as the live list.
            OrderListResponse result =info.GetHistoryOrderList(obj, version, ref meta);
            BaseResponse<OrderListResponse> response = new BaseResponse<OrderListResponse>()
            {
                Meta = meta,
                Body = result,
            };
            return response;
        }

        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="obj">{"Token":"", "OrderId":""}</param>
        [HttpPost]
        public BaseResponse<object> GetOrderDetails(JObject obj)
        {
            Meta meta = new Meta();

            string str = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "talmelix_version");
            int version = string.IsNullOrEmpty(str) ? 0 : int.Parse(str.Replace(".", ""));
            // The detail result is returned inside an anonymous object, so the JSON body has the
            // shape {"OrderDetail": ...} rather than the detail's fields at the top level.
            OrderDetailResponse result =info.GetOrderDetails(obj, version, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = new { OrderDetail = result }
            };
            return response;
        }

        /// <summary>
        /// 获取订单详情ex
        /// </summary>
        /// <param name="obj">{"Token":"", "OrderId":""}</param>
        [HttpPost]
        public BaseResponse<object> GetOrderDetailsEx(JObject obj)
        {
            // Forwards unchanged, so both routes read the same version header and return the same
            // body shape.
            return GetOrderDetails(obj);
        }

        /// <summary>
        /// 接单
        /// </summary>
        /// <param name="obj">{"Token":"", "OrderId":""}</param>
        [HttpPost]
        [AcceptOrderPushNode]
        public BaseResponse<object> AcceptOrder(JObject obj)
        {
            Meta meta = new Meta();
            // Accepting an order takes no client version; success or failure comes back only
            // through meta, and the response body is always null.
            info.AcceptOrder(obj, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 接单Ex
        /// </summary>
        /// <param name="obj">{"Token":"", "OrderId":""}</param>
        [HttpPost]
        [AcceptOrderPushNode]
        public BaseResponse<object> AcceptOrderEx(JObject obj)
        {
            Meta meta = new Meta();
            // Same null-body response as AcceptOrder, but goes through Info.AcceptOrderEx.
            info.AcceptOrderEx(obj, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 完工
        /// </summary>
        /// <param name="obj">{"Token":"", "OrderId":"", "ServicePeopleCount":"", "Pictures":["url1","url2"]（上门阿姨），"Description":""}</param>
        [HttpPost]
        [FinishOrderPushNode]
        public BaseResponse<object> CompleteOrder(JObject obj)
        {
            Meta meta = new Meta();
            // Completion data such as people count, pictures and description travel inside obj and
            // are read by Info, not here.
            info.CompleteOrder(obj, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }
        /// <summary>
        /// 按工种类别完工
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> FinishServiceEx(JObject obj)
        {
            Meta meta = new Meta();
            string str = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "talmelix_version");
            // Unlike CompleteOrder, this finish path is version-aware and passes the parsed header
            // value to Info.FinishOrderEx.
            int version = string.IsNullOrEmpty(str) ? 0 : int.Parse(str.Replace(".", ""));
            info.FinishOrderEx(obj,version, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 改价
        /// </summary>
        /// <param name="obj">{"Token":"", "OrderId":"", "ChangedMoney":"40.00", "Reason":""}</param>
        [HttpPost, HttpGet]
        [ChangePricePushNode]
        public BaseResponse<object> ChangePrice(JObject obj)
        {
            Meta meta = new Meta();
            // The new amount and reason are read from obj by Info; this action only returns the
            // resulting meta.
            info.ChangePrice(obj, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }
         /// <summary>
         /// 取消订单
         /// </summary>
         /// <param name="obj"></param>
         /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> CancelOrderEx(JObject obj)
        {
            // Ignores the request body completely, so no order is touched, and the same refusal
            // comes back for every call.
            BaseResponse<object> response = new BaseResponse<object>();
            // Reports MISS_PARAMETER as the code but carries a custom message telling the worker
            // to contact support; clients should show ErrorMsg rather than rely on the code's
            // usual meaning.
            response.Meta = new Meta
            {
                ErrorCode = ErrorCode.MISS_PARAMETER.GetHashCode().ToString(),
                ErrorMsg = "抱歉，您主动已接单，不能随意取消，如有需要请联系客服400-000-0000"
            };
            return response;
        }

        /// <summary>
        /// 线下支付确认
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [FinishOrderPushNode]
        public BaseResponse<object> ConfirmPayoffline(JObject obj)
        {
            Meta meta = new Meta();
            string str = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "talmelix_version");
            // Confirming an offline payment depends on the client version, like the list and
            // finish actions.
            int version = string.IsNullOrEmpty(str) ? 0 : int.Parse(str.Replace(".", ""));
            info.ConfirmPayoffline(obj, version, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 通知用户支付
        /// 安排时间
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> NotifyClientPay(JObject obj)
        {
            Meta meta = new Meta();
            // Info.NotifyClientPay gets the raw body; whatever scheduling or payment data it
            // expects must be present in obj.
            info.NotifyClientPay(obj, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }
        
        /// <summary>
        /// 通知用户上门
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> NotifyClientGoneOut(JObject obj)
        {
            Meta meta = new Meta();
            // Notifies the client that the worker is on the way; only meta is returned.
            info.NotifyClientGoneOut(obj, ref meta);
            BaseResponse<object> response = new BaseResponse<object>()
            {
                Meta = meta,
                Body = null
            };
            return response;
        }


        #region 作废
        /// <summary>
        /// 出发
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> StartTheDoor(JObject obj)
        {
            BaseResponse<object> result = new BaseResponse<object>();

            // Checks for null before the dynamic conversion, so a missing body gets MISS_PARAMETER
            // instead of a runtime binder error inside Info.
            if (obj == null)
            {
                result.Meta = new Meta
                {
                    ErrorCode = ErrorCode.MISS_PARAMETER.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MISS_PARAMETER)
                };
                return result;
            }

            // Using dynamic means the Info.StartTheDoor overload is picked at runtime and fields
            // are read by name from the JSON.
            dynamic form = obj;
            // Meta starts as NONE (success), so if Info changes nothing the client sees success.
            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.NONE.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NONE)
            };
            // Unlike the actions above, this one logs any exception and maps it to
            // SYSTEM_EXCEPTION, so the client still gets a Meta response.
            try
            {
                info.StartTheDoor(form, ref meta);
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.SYSTEM_EXCEPTION.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SYSTEM_EXCEPTION);
            }
            result.Meta = meta;
            return result;
        }

        /// <summary>
        /// 开始服务
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> StartService(JObject obj)
        {
            BaseResponse<object> result = new BaseResponse<object>();

            if (obj == null)
            {
                result.Meta = new Meta
                {
                    ErrorCode = ErrorCode.MISS_PARAMETER.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MISS_PARAMETER)
                };
                return result;
            }

            // Same null guard, dynamic form and success-by-default Meta as StartTheDoor, but calls
            // Info.StartService.
            dynamic form = obj;
            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.NONE.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NONE)
            };
            // Exceptions are logged and turned into SYSTEM_EXCEPTION rather than passed on to the
            // framework.
            try
            {
                info.StartService(form, ref meta);
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.SYSTEM_EXCEPTION.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SYSTEM_EXCEPTION);
            }
            result.Meta = meta;
            return result;
        }
        /// <summary>
        /// 取消订单，删除订单
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> ConnotService(JObject obj)
        {
            // Same fixed refusal as CancelOrderEx; the body is ignored and no order changes.
            BaseResponse<object> response = new BaseResponse<object>();
            response.Meta = new Meta
            {
                ErrorCode = ErrorCode.MISS_PARAMETER.GetHashCode().ToString(),
                ErrorMsg = "抱歉，您主动已接单，不能随意取消，如有需要请联系客服400-000-0000"
            };
            return response;
        }
        /// <summary>
        /// 取消/删除订单
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> DeleteOrder(JObject obj)
        {
            BaseResponse<object> res = new BaseResponse<object>();
            // A null body is rejected before any dynamic access or database work.
            if (obj == null)
            {
                res.Meta = new Meta
                {
                    ErrorCode = ErrorCode.MISS_PARAMETER.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MISS_PARAMETER)
                };
                return res;
            }
            // Dynamic access on the JObject gives null for a missing property, so the ?. calls
            // below turn a missing Token or OrderId into null strings.
            dynamic acceptform = obj;
            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.NONE.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NONE)
            };
            // Every early return inside this try sets res.Meta itself; only the success and
            // exception paths reach the assignment after the catch.
            try
            {
                #region cancel or delete
                string tokenStr = acceptform.Token?.ToString();
                string orderId = acceptform.OrderId?.ToString();
                // The token is checked before the order id, so a request missing both reports
                // TOKEN_MISS.
                if (string.IsNullOrWhiteSpace(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.TOKEN_MISS.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TOKEN_MISS);
                    res.Meta = meta;
                    return res;
                }

                // VerifyToken writes its own error into meta when it fails and returns null; the
                // caller only needs to return that meta.
                var token = new Helper().VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }
                
                if (string.IsNullOrWhiteSpace(orderId))
                {
                    meta.ErrorCode = ErrorCode.MISS_PARAMETER.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "OrderId");
                    res.Meta = meta;
                    return res;
                }

                // A malformed OrderId makes the Guid constructor throw, and the catch below
                // reports it as SYSTEM_EXCEPTION, not as a missing parameter.
                var id = new Guid(orderId);
                // Finds the non-deleted worker record that belongs to the token's user and loads
                // its User with it; a user without such a record gets LOGIN_WORKER_ISNULL.
                var worker = await Ioc.Kernel.Get<IWorkerRepository>().All
                        .Include(x => x.User)
                        .FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);
                if (worker == null)
                {
                    meta.ErrorCode = ErrorCode.LOGIN_WORKER_ISNULL.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.LOGIN_WORKER_ISNULL);
                    res.Meta = meta;
                    return res;
                }

                // The order is looked up by id only, with no filter on owner, worker or deletion
                // state, and its related records are loaded in the same query.
                var order = await Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent)
                                                                                .Include(o => o.Client)
                                                                                .Include(o => o.Coupon)
                                                                                .Include(o => o.Evaluation)
                                                                                .Include(o => o.PaymentRecord)
                                                                                .Include(o => o.Refunds)
                                                                                .Include(o => o.Notes)
                                                                                .Include(o => o.ServiceType)
                                                                                .Include(o => o.Pictures)
                                                                                .Include(o => o.OperatingRecords)
                    .FirstOrDefaultAsync(x => x.Id == id);
                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.ORDER_NOT_EXIST.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ORDER_NOT_EXIST);
                    res.Meta = meta;
                    return res;
                }

                // The processor decides whether this worker may cancel or delete this order; its
                // ErrorCode and Message are passed straight to the client when IsSuccess is false.
                var action = Ioc.Kernel.Get<ServiceOrderProcessor>().WorkerDelete(order, worker);
                if (!action.IsSuccess)
                {
                    meta.ErrorCode = action.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = action.Message;
                    res.Meta = meta;
                    return res;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Database, Guid-format and processor exceptions all end up here; the details are
                // logged, and the client sees only the generic SYSTEM_EXCEPTION.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.SYSTEM_EXCEPTION.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SYSTEM_EXCEPTION);
            }
            // Reached on success, where meta is still NONE, or after an exception, where meta
            // holds SYSTEM_EXCEPTION; the body is never set.
            res.Meta = meta;
            return res;
        }
        #endregion

        #endregion
    }
}
