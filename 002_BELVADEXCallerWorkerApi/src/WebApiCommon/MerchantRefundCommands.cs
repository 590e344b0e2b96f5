/*
 * Lets a merchant approve or reject the untreated refund application on one of its orders. The
 * merchant is found through the token's ParentUserId. Both public methods call AuditAsync.
 * AuditAsync opens one unit-of-work transaction, finds the merchant, the order and the application
 * form, and runs AuditProcessor for the acting user. It commits only when the audit succeeds. An
 * approval also queues PaymentRefundJob, and only after the commit. Every outcome is reported
 * through Meta of a BaseResponse, as an error code and message.
 */
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using Ninject.Parameters;

namespace WebApiCommon
{
    /// <summary>
    /// 微信读单的退款命令：门店（商户或其员工）按订单号同意或拒绝待处理的退款申请
    /// </summary>
    public static class MerchantRefundCommands
    {
        /// <summary>拒绝退款</summary>
        public static Task<BaseResponse<object>> RejectAsync(IApiCommand command)
        {
            return AuditAsync(command, false);
        }

        /// <summary>同意退款：提交后由退款任务退回微信支付</summary>
        public static Task<BaseResponse<object>> AgreeAsync(IApiCommand command)
        {
            return AuditAsync(command, true);
        }

        private static async Task<BaseResponse<object>> AuditAsync(IApiCommand command, bool pass)
        {
            var response = new BaseResponse<object>();
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            using (var transaction = unitOfWork.BeginTransaction())
            {
                // shouldInherit is true, so the repositories and AuditProcessor resolved below,
                // and what they resolve in turn, all get this unit of work and so work inside this
                // transaction.
                var parameter = new ConstructorArgument("unitOfWork", unitOfWork, true);
                // The merchant is looked up through the parent user. The user handed to the
                // processor further down is the token's own UserId, so an employee acts on the
                // owner's orders.
                int ownerUserId = command.token.ParentUserId;
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>(parameter).All.FirstOrDefaultAsync(x => x.UserId == ownerUserId && !x.IsDelete);
                // The order must have the requested code, be served by this merchant both as
                // ServiceProviderId and as WxOrderMerchantId, and not be deleted by the merchant.
                // With no merchant the order query is skipped and the result is OrderNotExist.
                var order = merchant == null ? null : await Ioc.Kernel.Get<IServiceOrderRepository>(parameter).All.FirstOrDefaultAsync(x => x.OrderCode == command.order_no
                    && x.ServiceProviderType == UserTypeEnum.Merchant && x.ServiceProviderId == merchant.UserId && x.WxOrderMerchantId == merchant.Id && !x.MerchantDeleted);
                if (order == null)
                {
                    // Any return before Commit leaves the using block without committing the
                    // transaction.
                    return Failed(response, ErrorCode.OrderNotExist, ErrorCode.OrderNotExist.GetDescriptionFromEnumValue());
                }
                // Only an undeleted application in the Untreated state counts. An order whose
                // refund was already handled ends with NoRecord.
                var form = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>(parameter)
                    .First(x => !x.IsDelete && x.Order.Id == order.Id && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Untreated);
                if (form == null)
                {
                    return Failed(response, ErrorCode.NoRecord, "退款单不存在");
                }
                var user = Ioc.Kernel.Get<IUserRepository>(parameter).First(x => x.UserId == command.token.UserId);
                var processor = Ioc.Kernel.Get<AuditProcessor>(parameter);
                // A blank or whitespace-only reason is replaced with a fixed text that matches the
                // decision.
                string reason = string.IsNullOrWhiteSpace(command.reason) ? (pass ? "商家同意退款" : "商家拒绝退款") : command.reason;
                ActionResult result = pass ? processor.PassForMerchantWx(user, form, reason) : processor.NoPassForMerchantWx(user, form, reason);
                if (!result.IsSuccess)
                {
                    // The processor's own error code and message are passed to the caller
                    // unchanged, and nothing is committed.
                    return Failed(response, result.ErrorCode, result.Message);
                }
                // The commit happens only after a successful audit, and the job is queued only
                // after the commit. No refund job is queued for an audit that failed.
                transaction.Commit();
                if (pass)
                {
                    HangfireBackgroundJobManager.Instance.Enqueue<Jobs.PaymentRefundJob, Jobs.PaymentRefundJobArgs>(new Jobs.PaymentRefundJobArgs { OrderRefundId = form.ApplicationFormsId.ToString() });
                }
            }
            // Reached only when no early return happened, so Success is written only after a
            // committed audit.
            response.Meta.ErrorCode = ((int)ErrorCode.Success).ToString();
            response.Meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return response;
        }

        private static BaseResponse<object> Failed(BaseResponse<object> response, ErrorCode code, string message)
        {
            response.Meta.ErrorCode = ((int)code).ToString();
            response.Meta.ErrorMsg = message;
            return response;
        }
    }
}
