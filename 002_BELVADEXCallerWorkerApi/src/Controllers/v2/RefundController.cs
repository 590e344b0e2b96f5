/*
 * Worker-facing HTTP POST endpoints for refunds: listing refund reasons, creating an order refund,
 * auditing direct-pay refunds, and listing pending and historical refunds. Each action reads
 * string fields from a JObject body and checks the Token through ITokenRepository before it does
 * any work. Write actions open one unit-of-work transaction and pass it as a Ninject
 * ConstructorArgument, so that repositories and processors share it, and then commit or roll back
 * based on the ActionResult. List actions merge order refund forms (Type "0") with direct-pay
 * refunds (Type "1") into one response shape.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.DirectPayAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service.AuditService;
using DomainModel.Service.DirectPayService;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using WebApiCommon;
using DomainModel.Aggregate.AuditAggregate;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Token;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// Every action reports its outcome in response.Meta as a numeric error code string plus a
    /// description, rather than through HTTP status codes.
    /// </summary>
    public class RefundController : ApiController
    {
        [HttpPost]
        public BaseResponse<List<Models.RefundReason>> GetRefundReasonEnum(JObject obj)
        {
            // The request body is not read, and no token is checked.
            var response = new BaseResponse<List<Models.RefundReason>>();

            response.Body = new List<Models.RefundReason>();
            // Lists every member of RefundReasonEnum in declaration-value order, so clients can
            // post the Value back as CreateOrderRefund's Reason.
            var enums = Enum.GetValues(typeof(RefundReasonEnum)).Cast<RefundReasonEnum>();
            foreach (var item in enums)
            {
                // Value is the enum's integer value as a string, because an int-backed enum's
                // GetHashCode returns its underlying value; a member worth 3 yields "3".
                var reason = new Models.RefundReason
                {
                    Name = item.GetDescriptionFromEnumValue(),
                    Value = item.GetHashCode().ToString(),
                };
                response.Body.Add(reason);
            }
            // ErrorCode values are sent the same way, as integer strings from GetHashCode,
            // throughout this controller.
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return response;
        }

        /// <summary>
        /// 工人端创建退款单
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<Object> CreateOrderRefund(JObject obj)
        {
            //auth
            var token = obj.GetValue("Token").ToString();//获取用户token
            // Every field is read with GetValue(...).ToString() and no null-conditional operator,
            // so a missing Token, OrderId, Reason, RefundAmount or Remark throws before any
            // response is built.
            var orderID = obj.GetValue("OrderId").ToString();
            var reason = obj.GetValue("Reason").ToString();
            
            var refundAmount = obj.GetValue("RefundAmount").ToString();
            var remark = obj.GetValue("Remark").ToString();

            var response = new BaseResponse<object>();

            //检查token
            var t = Ioc.Kernel.Get<ITokenRepository>().First(token);
            // A null token lookup means the caller is not logged in; this returns before any
            // transaction is opened.
            if (t == null)
            {
                response.Meta.ErrorCode = ErrorCode.NotLoggedIn.GetHashCode().ToString();
                response.Meta.ErrorMsg = ErrorCode.NotLoggedIn.GetDescriptionFromEnumValue();
                return response;
            }
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            // The transaction is opened before any repository is resolved, so every read and write
            // below belongs to this scope.
            var scope = unitOfWork.BeginTransaction();
            // The third argument makes the ConstructorArgument inherit into nested Ninject
            // resolutions, so dependencies of the repositories and processor get the same
            // unitOfWork.
            var unitOfWorkAP = new ConstructorArgument("unitOfWork", unitOfWork, true);
            var currentUser = Ioc.Kernel.Get<IUserRepository>(unitOfWorkAP).First(a => a.UserId == t.UserId);
            // OrderId must be a GUID string; a malformed value throws here. The order lookup uses
            // First, so an unknown id also throws rather than returning an error code.
            var id = new Guid(orderID);
            // PaymentRecord is eagerly loaded with the order, since the refund form is built from
            // the loaded order.
            var order = Ioc.Kernel.Get<IServiceOrderRepository>(unitOfWorkAP).All.Include(x => x.PaymentRecord).First(a => a.Id == id);
            //转换参数
            var _reason = (RefundReasonEnum)Convert.ToInt32(reason);
            var _refundAmount = Convert.ToDecimal(refundAmount);
            // The domain order builds the refund form and the processor validates and persists it.
            // Only the processor's IsSuccess decides whether the transaction commits.
            var orderRefund = order.CreateOrderRefundApplicationForms(currentUser, _reason, _refundAmount, remark);
            var result = Ioc.Kernel.Get<OrderRefundApplilcationFormsProcessor>(unitOfWorkAP).Submit(orderRefund);
            if (result.IsSuccess)
            {
                scope.Commit();
                response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            }
            else
            {
                scope.RollBack();
                // On failure the processor's own error code and message are returned after
                // rollback, so nothing from this request is saved.
                response.Meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                response.Meta.ErrorMsg = result.Message;
            }
            return response;
        }

        /// <summary>
        /// 退款审核
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<Object> AuditRefund(JObject obj)
        {
            //auth
            var token = obj.GetValue("Token").ToString();//获取用户token
            // Id is the refund's integer id, Result is "1" to agree, and Type picks the flow ("0"
            // for an order refund, anything else for direct pay).
            var id = obj.GetValue("Id").ToString();
            var isAgree = obj.GetValue("Result").ToString();
            var auditType = obj.GetValue("Type").ToString();

            var response = new BaseResponse<object>();

            //检查token
            var t = Ioc.Kernel.Get<ITokenRepository>().First(token);
            if (t == null)
            {
                response.Meta.ErrorCode = ErrorCode.NotLoggedIn.GetHashCode().ToString();
                response.Meta.ErrorMsg = ErrorCode.NotLoggedIn.GetDescriptionFromEnumValue();
                return response;
            }
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            var scope = unitOfWork.BeginTransaction();
            var unitOfWorkAP = new ConstructorArgument("unitOfWork", unitOfWork, true);
            // The caller must have a Worker record for the token's user; First throws if none
            // exists.
            var currentWorker = Ioc.Kernel.Get<IWorkerRepository>(unitOfWorkAP).First(a => a.UserId == t.UserId);

            var _id = Convert.ToInt32(id);
            // Only the exact string "1" counts as agreement; any other value, "true" included, is
            // treated as a rejection.
            var _isAgree = isAgree.Equals("1") ? true : false;
            ActionResult result;

            // Type "0" routes to OrderRefundAudit, which always throws. The exception leaves this
            // method before the commit or rollback step, so only other Type values reach a result.
            if (auditType.Equals("0"))
            {
                result = OrderRefundAudit(currentWorker, _isAgree,_id, unitOfWorkAP);
            }
            else
            {
                result = DirectPayRefundAudit(currentWorker, _isAgree, _id, unitOfWorkAP);
            }

            if (result.IsSuccess)
            {
                scope.Commit();
                response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            }
            else
            {
                scope.RollBack();
                response.Meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                response.Meta.ErrorMsg = result.Message;
            }
            return response;
        }

        /// <summary>
        /// The order-refund audit flow is marked Obsolete and its body always throws.
        /// </summary>
        [Obsolete("退款流程已经不需要工人确认啦")]
        private ActionResult OrderRefundAudit(Worker worker, bool pass, int id, ConstructorArgument argument)
        {
            throw new Exception("不在支持此退款流程");
        }

        private ActionResult DirectPayRefundAudit(Worker worker, bool pass, int id, ConstructorArgument argument)
        {
            var workerUserId = worker.UserId;
            // The query matches on both the id and the direct pay's receiver, so a worker can only
            // act on refunds paid to them. A non-matching id throws from First.
            var refund = Ioc.Kernel.Get<IDirectPayRefoundsRepository>(argument).First(a => a.Id == id && a.DirectPay.Receiver.UserId == workerUserId);
            var refundProcessor = Ioc.Kernel.Get<DirectPayRefoundsProcessor>(argument);
            ActionResult result;
            //目前只有确认并申请退款不要工人确认...所以工人审核验页只能返回以下其中一个状态
            if (pass)
            {
                // Agreement records the worker's confirmation through the processor, and rejection
                // repeals the refund. Either call runs inside AuditRefund's transaction, and
                // AuditRefund commits only if IsSuccess.
                result = refundProcessor.WorkerConfim(refund, worker);
            }
            else
            {
                result = refundProcessor.Repeal(refund);
            }
            return result;
        }

        /// <summary>
        /// 退款待审核列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> RefundAuditList(JObject obj)
        {
            // Unlike the other actions, this one guards against a null body and an empty token
            // before touching the token repository.
            if (obj==null)
            {
                return new BaseResponse<object>()
                {
                    Meta = new Meta()
                    {
                        ErrorCode = ErrorCode.NoParamters.GetHashCode().ToString(),
                        ErrorMsg = ErrorCode.NoParamters.GetDescriptionFromEnumValue(),
                    }
                }; ;
            }
            string token = obj.GetValue("Token")?.ToString();
            if (string.IsNullOrEmpty(token))
            {
                return new BaseResponse<object>()
                {
                    Meta = new Meta()
                    {
                        ErrorCode = ErrorCode.NotLoggedIn.GetHashCode().ToString(),
                        ErrorMsg = ErrorCode.NotLoggedIn.GetDescriptionFromEnumValue(),
                    }
                };
            }
            var response = new BaseResponse<object>();
            var t = Ioc.Kernel.Get<ITokenRepository>().First(token);
            if (t == null)
            {
                response.Meta.ErrorCode = ErrorCode.NotLoggedIn.GetHashCode().ToString();
                response.Meta.ErrorMsg = ErrorCode.NotLoggedIn.GetDescriptionFromEnumValue();
                return response;
            }
            // Order refund forms are selected when the worker is the service provider, the form is
            // UnderReview or has the raw status value 4, and the provider has not confirmed it
            // yet.
            var applyforms = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>().All.Where(a => a.Order.ServiceProviderType == UserTypeEnum.Worker && a.Order.ServiceProviderId == t.UserId && (a.ApplicationFormsStatus == ApplicationFormsStatusEnum.UnderReview || (int)a.ApplicationFormsStatus == 4) && a.ServiceProviderConfirm == false).ToList();
            // Direct-pay refunds are selected for the worker as receiver in UnderReview or Refund
            // status, not yet checked. This query is deferred and runs when the second loop
            // enumerates it.
            var directpays= Ioc.Kernel.Get<IDirectPayRefoundsRepository>().All.Where(a => a.DirectPay.Receiver.UserId == t.UserId && (a.Status == DirectPayRefoundStatusEnum.UnderReview || a.Status == DirectPayRefoundStatusEnum.Refund) && a.IsWorkerCheck == false);
            var list= new List<RefundAduitItem>();
            // This empty list is later replaced by the List/Count object assigned to Body below.
            response.Body = new List<RefundAduitItem>();
            foreach (var item in applyforms)
            {
                var model= new RefundAduitItem();
                model.Id = item.ApplicationFormsId.ToString();
                model.OrderCode = item.Order.OrderCode;
                model.Reason = item.Reason.GetDescriptionFromEnumValue();
                model.Remark = item.Remark;
                model.Time = Utility.ConvertDateTime(item.ApplicationFormsCreateDate);
                model.Type = "0";
                model.Amount = item.RefundAmount.ToString();
                //待审核
                string status = String.Empty;
                // The status maps to a display label, and unmapped statuses stay empty. For
                // example, Review gives "未通过" and Refund gives "退款中".
                switch (item.ApplicationFormsStatus)
                {
                    case ApplicationFormsStatusEnum.UnderReview:
                        {
                            status = "审核中";
                            break;
                        }

                    case ApplicationFormsStatusEnum.Review:
                        {
                            status = "未通过";
                            break;
                        }
                    case ApplicationFormsStatusEnum.Refund:
                        {
                            status = "退款中";
                            break;
                        }
                    default:
                        break;
                }
                // A Refund-status form with RefundedTime set is shown as refunded ("已退款") instead
                // of "退款中".
                status = (item.ApplicationFormsStatus == ApplicationFormsStatusEnum.Refund && item.RefundedTime != null) ? "已退款" : status;
                // The query already filtered on ServiceProviderConfirm == false, so this yields
                // "0" for every form listed here.
                model.Confirm = item.ServiceProviderConfirm ? "1" : "0";
                model.Status = status;
                list.Add(model);
            }

            foreach (var item in directpays)
            {
                
                var model = new RefundAduitItem();
                model.Id = item.Id.ToString();
                // Direct-pay refunds have no order, so OrderCode is empty, and Remark comes from
                // the worker's check remark.
                model.OrderCode = "";
                model.Reason = item.Reason;
                model.Remark = item.WorkerCheckReamrk;
                model.Time = Utility.ConvertDateTime(item.CreateTime);
                model.Type = "1";
                model.Amount = item.Money.Amount.ToString();
                //待审核
                string status = String.Empty;
                switch (item.Status)
                {
                    case DirectPayRefoundStatusEnum.UnderReview:
                        {
                            status = "审核中";
                            break;
                        }
                    case DirectPayRefoundStatusEnum.Review:
                        {
                            status = "未通过";
                            break;
                        }
                    case DirectPayRefoundStatusEnum.Refund:
                        {
                            status = "退款中";
                            break;
                        }
                    case DirectPayRefoundStatusEnum.Refunded:
                        {
                            status = "已退款";
                            break;
                        }
                    default:
                        break;
                }
                model.Status = status;
                // Confirm here depends on whether WorkerCheckTime is set, not on the IsWorkerCheck
                // flag used in the filter.
                model.Confirm = item.WorkerCheckTime == null ? "0" : "1";
                list.Add(model);
            }

            // Count is the size of the combined list; this list is not paged.
            var count = list.Count;

            var body = new
            {
                List = list,
                Count=count
            };
            response.Body = body;
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return response;
        }

        /// <summary>
        /// 退款历史列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> RefundHistoryList(JObject obj)
        {
            var response = new BaseResponse<object>();
            var token = obj.GetValue("Token")?.ToString();
            var pageSize = obj.GetValue("PageSize")?.ToString();
            var pageIndex = obj.GetValue("PageIndex")?.ToString();

            var t = Ioc.Kernel.Get<ITokenRepository>().First(token);
            // A failed token lookup here returns NoParamters, where the other actions return
            // NotLoggedIn.
            if (t == null)
            {
                response.Meta.ErrorCode = ErrorCode.NoParamters.GetHashCode().ToString();
                response.Meta.ErrorMsg = ErrorCode.NoParamters.GetDescriptionFromEnumValue();
                return response;
            }

            // Missing PageSize or PageIndex become null strings, which Convert.ToInt32 turns into
            // 0.
            var pSize = Convert.ToInt32(pageSize);
            var pIndex = Convert.ToInt32(pageIndex);

            var orderRefunds = Ioc.Kernel
                .Get<IOrderRefundApplilcationFormsRepository>().All;
            var directPayRefounds = Ioc.Kernel.Get<IDirectPayRefoundsRepository>().All;

            // Order history covers forms the worker has confirmed, in Review or Refund status,
            // with RefundedTime set. Reuslt is true when the raw status value equals 2.
            var orderRefundHistory = orderRefunds.Where(or => or.ServiceProviderConfirm == true && or.Order.ServiceProviderId == t.UserId && or.Order.ServiceProviderType == UserTypeEnum.Worker && (or.ApplicationFormsStatus == ApplicationFormsStatusEnum.Review || or.ApplicationFormsStatus == ApplicationFormsStatusEnum.Refund) && or.RefundedTime != null)
                .Select(or => new _refundHistoryItem()
                {
                    Id = or.ApplicationFormsId,
                    OrderCode = or.Order.OrderCode,
                    Reason = ((int)or.Reason).ToString(),
                    Remark = or.Remark,
                    Reuslt = (int)or.ApplicationFormsStatus == 2,
                    Time = or.ServiceProviderConfirmTime,
                    Type = 0,
                    Amount = or.RefundAmount.ToString()
                });

            // Direct-pay history covers Review and Refunded refunds for the worker as receiver,
            // and Reuslt is true only for Refunded. WorkerCheckTime.Value is read as the sort
            // time.
            var directPayRefundHistory = directPayRefounds.Where(dr => (dr.Status == DirectPayRefoundStatusEnum.Review || dr.Status == DirectPayRefoundStatusEnum.Refunded) && dr.DirectPay.Receiver.UserId == t.UserId)
                .Select(dr => new _refundHistoryItem()
                {
                    Id = dr.Id,
                    OrderCode = "",
                    Reason = dr.Reason,
                    Remark = dr.WorkerCheckReamrk,
                    Reuslt = dr.Status == DirectPayRefoundStatusEnum.Refunded,
                    Time = dr.WorkerCheckTime.Value,
                    Type = 1,
                    Amount = dr.Money.Amount.ToString()
                });

            // Union also removes identical rows. The combined set is sorted newest first and then
            // paged as 1-based: PageIndex 2 with PageSize 10 skips 10 and takes 10.
            var page = orderRefundHistory.Union(directPayRefundHistory)
                .OrderByDescending(a => a.Time).Skip((pIndex - 1) * pSize).Take(pSize);
            var historyItems = new List<RefundHistoryItem>();
            foreach (var or in page)
            {
                var model = new RefundHistoryItem();
                model.Id = or.Id.ToString();
                model.OrderCode = or.OrderCode;
                model.Reason = or.Reason;
                model.Remark = or.Remark;
                // Reuslt is turned into a display label: true becomes "通过" and false becomes
                // "不通过".
                model.Result = or.Reuslt == true ? "通过" : "不通过";
                model.Time = or.Time == null ? null : Utility.ConvertDateTime(or.Time.Value);
                model.Type = or.Type.ToString();
                model.Amount = or.Amount;
                historyItems.Add(model);
            }

            // The total re-runs the same Union without paging, so Count is the full number of
            // history rows, not the page size.
            var total = orderRefundHistory.Union(directPayRefundHistory).Count();

            var body = new
            {
                List = historyItems,
                Count = total
            };

            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            response.Body = body;
            return response;

        }
    }
}
