/*
 * Records a worker's single decision on a direct-pay refund: agreeing moves it to Refund, refusing
 * moves it to Review. Both go through Check, which acts only on an existing refund still
 * UnderReview and not yet worker-checked. Check then stamps the check flag, time and remark and
 * saves the refund.
 */
using System;
using DomainModel.Aggregate.DirectPayAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service.DirectPayService
{
    /// <summary>
    /// 直付退款的师傅审核
    /// </summary>
    public class DirectPayRefoundsProcessor
    {
        private readonly IDirectPayRefoundsRepository refundRepository;

        public DirectPayRefoundsProcessor(IDirectPayRefoundsRepository refundRepository)
        {
            this.refundRepository = refundRepository;
        }

        /// <summary>师傅同意退款：转为退款中</summary>
        public ActionResult WorkerConfim(DirectPayRefounds refund, Aggregate.Worker worker)
        {
            return Check(refund, DirectPayRefoundStatusEnum.Refund, "师傅同意退款");
        }

        /// <summary>师傅拒绝退款</summary>
        public ActionResult Repeal(DirectPayRefounds refund)
        {
            return Check(refund, DirectPayRefoundStatusEnum.Review, "师傅拒绝退款");
        }

        private ActionResult Check(DirectPayRefounds refund, DirectPayRefoundStatusEnum status, string remark)
        {
            if (refund == null)
            {
                return ServiceOrderProcessor.Fail(ErrorCode.NoEntity, "退款单不存在");
            }
            // Either condition blocks a second decision, so refusing after agreeing fails with the
            // already-audited error and leaves the refund as it was.
            if (refund.IsWorkerCheck || refund.Status != DirectPayRefoundStatusEnum.UnderReview)
            {
                return ServiceOrderProcessor.Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "退款单已审核");
            }
            // Setting IsWorkerCheck together with the new status is what makes the decision final
            // for later calls.
            refund.Status = status;
            refund.IsWorkerCheck = true;
            refund.WorkerCheckTime = DateTime.Now;
            refund.WorkerCheckReamrk = remark;
            refundRepository.Save(refund);
            return ActionResult.Succeed(new ActionResult());
        }
    }
}
