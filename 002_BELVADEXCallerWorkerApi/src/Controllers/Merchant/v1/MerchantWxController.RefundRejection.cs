/*
 * Handles a merchant's rejection of a pending refund application on a service order and reports
 * the outcome in the response's Meta. The request body is checked first: its token, then its order
 * id. A cache entry keyed by user and order then blocks repeat submissions. The work runs in a
 * retry loop. Each pass opens a transaction on a new unit of work and hands that unit of work to
 * the processor and repositories. It then loads the merchant, the order and the pending refund,
 * and passes the refund to AuditProcessor.NoPassForMerchantWx. The transaction commits only if the
 * processor succeeds.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using DomainModel.Service;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Repository;
using DomainModel.Enum;
using BELVADEX.Caller.DI;
using Ninject;
using Ninject.Parameters;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantWxController : ApiController
    {
        /// <summary>
        /// 商家拒绝退款
        /// </summary>
        /// <returns></returns>
        public async Task<BaseResponse<dynamic>> Post(dynamic obj)
        {
            // Callers read the outcome from Meta; errors are reported there rather than thrown.
            var response = new BaseResponse<dynamic>();

            if (obj == null)
            {
                // Error codes are written as the enum's numeric value in string form, alongside
                // the enum's description.
                response.Meta = new Meta { ErrorCode = ((ErrorCode.OtherError)).GetHashCode().ToString(), ErrorMsg = ((ErrorCode.OtherError)).GetDescriptionFromEnumValue() };
                return response;
            }
            // meta starts as success. Each failing check overwrites its code and message before
            // returning, so its last state is what the caller sees.
            var meta = new Meta { ErrorCode = ((ErrorCode.Success)).GetHashCode().ToString(), ErrorMsg = ((ErrorCode.Success)).GetDescriptionFromEnumValue() };

            try
            {
                //验证Token
                string token = obj.Token?.ToString();
                // Both values are read with ?. so a missing property yields null and falls into
                // the checks below instead of throwing.
                string orderId_string = obj.OrderId?.ToString();

                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ((ErrorCode.PrssCaused12SubError)).GetHashCode().ToString();
                    meta.ErrorMsg = ((ErrorCode.PrssCaused12SubError)).GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }

                //token校验
                var Token = new Helper().VerifyToken(token, ref meta);

                // VerifyToken signals failure by returning null and writes the error into meta
                // through ref, so meta is returned as it stands.
                if (Token == null)
                {
                    response.Meta = meta;
                    return response;
                }
                Guid orderId;
                // The order id must parse as a Guid; for example "123" fails TryParse and returns
                // OtherError with a fixed message.
                if (string.IsNullOrEmpty(orderId_string) || !Guid.TryParse(orderId_string, out orderId))
                {
                    meta.ErrorCode = ((ErrorCode.OtherError)).GetHashCode().ToString();
                    meta.ErrorMsg = "OrderId参数不正确";
                    response.Meta = meta;
                    return response;
                }

                var version = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "zjsh_version");
                // A header such as "1.2.0" becomes 120, and a missing header gives 100. A
                // non-numeric value makes int.Parse throw, which the outer catch turns into
                // OutOfServices.
                var version_int = string.IsNullOrEmpty(version) ? 100 : int.Parse(version.Replace(".", ""));


                //防止重复提交
                var cache_key = string.Format(_cahce_merchantwx_reject_refund, Token.UserId, orderId);
                // The key combines the user and the order, and the entry is set before any work.
                // This method never clears it, so a second request for the same pair is refused
                // with PleaseDontDoThatOperation while the entry remains, however the first
                // request ended.
                var getCache = CacheHelper.GetCache(cache_key);
                if (getCache == null)
                {
                    CacheHelper.SetCache(cache_key, obj, expired);
                }
                else
                {
                    meta.ErrorCode = ((ErrorCode.PleaseDontDoThatOperation)).GetHashCode().ToString();
                    meta.ErrorMsg = ((ErrorCode.PleaseDontDoThatOperation)).GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }

                // Only an exception in the inner try sets isRepeat. The loop breaks after the pass
                // where num reaches 6, so there are at most six attempts; early returns and
                // processor failures end without a retry.
                int num = 0;
                bool isRepeat;
                do
                {
                    num += 1;
                    isRepeat = false;
                    // Each attempt resolves a new unit of work and transaction.
                    var unitOfWork = BELVADEX.Caller.DI.Ioc.Kernel.Get<IUnitOfWork>();
                    using (var transaction = unitOfWork.BeginTransaction())
                    {
                        // The processor and both repositories receive this unit of work as the
                        // constructor argument named unitOfWork. Its changes therefore commit or
                        // roll back with this transaction, and the true flag lets Ninject pass it
                        // to nested dependencies as well.
                        var unitOfWorkRepo = new ConstructorArgument("unitOfWork", unitOfWork, true);
                        var processor = BELVADEX.Caller.DI.Ioc.Kernel.Get<AuditProcessor>(unitOfWorkRepo);
                        var orderRepository = BELVADEX.Caller.DI.Ioc.Kernel.Get<IServiceOrderRepository>(unitOfWorkRepo);
                        var _merchantDAO = BELVADEX.Caller.DI.Ioc.Kernel.Get<IMerchantRepository>(unitOfWorkRepo);

                        try
                        {
                            // The merchant must not be deleted, must be enabled, must accept
                            // orders with the matching status, and must belong to the token's
                            // user. Otherwise the same error as a missing token is returned.
                            var merchant = await _merchantDAO.All
                               .Include(x => x.User)
                               .Include(x => x.Services)
                               .FirstOrDefaultAsync(x => !x.IsDelete && x.IsEnable && x.AllowAcceptOrder && x.Status == MerchantStatus.AllowAcceptOrder && x.UserId == Token.UserId);

                            if (merchant == null)
                            {
                                meta.ErrorCode = ((ErrorCode.PrssCaused12SubError)).GetHashCode().ToString();
                                meta.ErrorMsg = ((ErrorCode.PrssCaused12SubError)).GetDescriptionFromEnumValue();
                                response.Meta = meta;
                                return response;
                            }

                            // The order must match both the merchant's user as a merchant-type
                            // provider and WxOrderMerchantId, and must not be deleted on the
                            // merchant side.
                            var serviceOrder = await orderRepository.All
                                .Include(o => o.Agent)
                                .Include(o => o.Client)
                                .Include(o => o.Coupon)
                                .Include(o => o.Evaluation)
                                .Include(o => o.PaymentRecord)
                                .Include(o => o.PaymentRecord.Payments)
                                .Include(o => o.Refunds)
                                .Include(o => o.Notes)
                                .Include(o => o.ServiceType)
                                .Include(o => o.Pictures)
                                .Include(o => o.OperatingRecords)
                                .FirstOrDefaultAsync(x => x.ServiceProviderId == merchant.UserId && x.ServiceProviderType == UserTypeEnum.Merchant && !x.MerchantDeleted && x.Id == orderId && x.WxOrderMerchantId==merchant.Id);

                            if (serviceOrder == null)
                            {
                                meta.ErrorCode = ((ErrorCode.Caused10SubError)).GetHashCode().ToString();
                                meta.ErrorMsg = ((ErrorCode.Caused10SubError)).GetDescriptionFromEnumValue();
                                response.Meta = meta;
                                return response;
                            }

                            // The included refunds are replaced by a fresh query on the order id,
                            // through a repository resolved without the shared unit-of-work
                            // argument.
                            serviceOrder.Refunds = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>().Find(o => o.Order.Id == orderId).ToList();

                            // Only the first undeleted application in UnApplligation status is
                            // acted on.
                            var refund = serviceOrder.Refunds?.FirstOrDefault(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.UnApplligation);

                            if (refund == null)
                            {
                                meta.ErrorCode = ((ErrorCode.OtherError)).GetHashCode().ToString();
                                meta.ErrorMsg = "退款单不存在";
                                response.Meta = meta;
                                return response;
                            }


                            // The merchant's user is passed as the operator, with a fixed
                            // rejection reason.
                            var response_result = processor.NoPassForMerchantWx(merchant.User, refund, "商家拒绝退款");

                            // On failure nothing is committed, and the transaction is disposed
                            // when the using block exits. The processor's own code and message are
                            // passed through.
                            if (response_result.IsSuccess)
                            {
                                transaction.Commit();
                                meta.ErrorCode = ((ErrorCode.Success)).GetHashCode().ToString();
                                meta.ErrorMsg = ((ErrorCode.Success)).GetDescriptionFromEnumValue();
                            }
                            else
                            {
                                meta.ErrorCode = response_result.ErrorCode.GetHashCode().ToString();
                                meta.ErrorMsg = response_result.Message;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The attempt is rolled back and logged, and OutOfServices is set. If
                            // this was the last attempt, that meta is the final answer.
                            isRepeat = true;
                            transaction.RollBack();
                            WebApiCommon.LoggerHelper.Error(ex.Message + "--->重试", ex);
                            meta.ErrorCode = ((ErrorCode.OutOfServices)).GetHashCode().ToString();
                            meta.ErrorMsg = ((ErrorCode.OutOfServices)).GetDescriptionFromEnumValue();
                        }
                    }

                    // Logs the attempt count on every pass, whether it succeeded or failed.
                    WebApiCommon.LoggerHelper.Info(string.Format("{0}执行第{1}次", System.Reflection.MethodBase.GetCurrentMethod().Name, num));
                    if (num > 5) break;
                } while (isRepeat);
            }
            catch (Exception ex)
            {
                // Covers failures outside the inner try, such as header parsing or the cache
                // calls.
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ((ErrorCode.OutOfServices)).GetHashCode().ToString();
                meta.ErrorMsg = ((ErrorCode.OutOfServices)).GetDescriptionFromEnumValue();
            }

            // Reached after the loop ends: on success, on a processor failure, or once retries run
            // out.
            response.Meta = meta;

            return response;
        }
    }
}
