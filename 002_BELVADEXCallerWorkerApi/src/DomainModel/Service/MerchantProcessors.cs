/*
 * Domain services that persist worker and merchant edits, turn a withdrawal request into frozen
 * balance plus a ledger entry, and open the first audit step for worker and merchant registration
 * forms. Each delegates storage to the repositories passed to its constructor. A withdrawal moves
 * money inside the newest account period, from CanWithdrawBalance to LockedBalance, and records it
 * as a debit settlement keyed by the withdrawal code. Registration submits look up step 1 of their
 * audit template first, and when it is missing they stop with a SystemError and change nothing.
 */
using System;
using System.Linq;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service
{
    public partial class WorkerProcessor
    {
        /// <summary>保存师傅（含登录账号）的修改</summary>
        public ActionResult Edit(Aggregate.Worker worker)
        {
            // Saves unconditionally and always reports success; no field is checked here.
            workerRepository.Save(worker);
            return ActionResult.Succeed(new ActionResult());
        }
    }

    /// <summary>
    /// 商户
    /// </summary>
    public class MerchantProcessor
    {
        private readonly IMerchantRepository merchantRepository;

        public MerchantProcessor(IMerchantRepository merchantRepository)
        {
            this.merchantRepository = merchantRepository;
        }

        /// <summary>保存商户（含登录账号、设备）的修改</summary>
        public void Edit(Merchant merchant)
        {
            merchantRepository.Save(merchant);
        }
    }

    /// <summary>
    /// 提现申请
    /// </summary>
    public interface IAccountWithdrawalsProcessor
    {
        string CreateBillNumber(int userId);

        ActionResult SettleWithdrawalsRecord(AccountWithdrawals withdrawals);
    }

    /// <summary>
    /// 提现申请：单号，从最新账期的可提现余额冻结提现金额，申请转为提现中，记商户收支明细（交易号为提现单号）
    /// </summary>
    public class AccountWithdrawalsProcessor : IAccountWithdrawalsProcessor
    {
        private readonly IAccountPeriodRepository accountPeriodRepository;
        private readonly IMerchantSettlementRepository settlementRepository;

        public AccountWithdrawalsProcessor(IAccountPeriodRepository accountPeriodRepository, IMerchantSettlementRepository settlementRepository)
        {
            this.accountPeriodRepository = accountPeriodRepository;
            this.settlementRepository = settlementRepository;
        }

        public string CreateBillNumber(int userId)
        {
            // Builds "TX", then the current local time to the millisecond as 17 digits, then the
            // user id. Two calls for the same user within one millisecond give the same number.
            return "TX" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + userId;
        }

        public ActionResult SettleWithdrawalsRecord(AccountWithdrawals withdrawals)
        {
            // The newest period is the non-deleted one with the highest Id for this user.
            AccountPeriod period = accountPeriodRepository.All.Where(a => a.UserId == withdrawals.UserId && !a.IsDelete).OrderByDescending(a => a.Id).FirstOrDefault();
            // A missing period or a balance below the request fails, while an equal balance
            // passes. For example, a balance of 500 and a request of 200 leave 300 withdrawable
            // and add 200 to LockedBalance.
            if (period == null || period.CanWithdrawBalance < withdrawals.ApplyAmount)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW, "可提现余额不足");
            }
            period.CanWithdrawBalance -= withdrawals.ApplyAmount;
            period.LockedBalance += withdrawals.ApplyAmount;
            accountPeriodRepository.Save(period);
            // Only the status on the passed object changes; this method does not save the
            // withdrawals object itself.
            withdrawals.ApplyStatus = ApplyStatusEnum.InDealWith;
            // Alipay puts the Alipay account into the channel text. Any other choice is recorded
            // as UNIONPAY with the bank name and card.
            bool alipay = withdrawals.UserGetMoneyType == UserGetMoneyTypeEnum.Alipay;
            // Records a debit of the full request, already marked settled, with the withdrawal
            // code as TradeNo.
            settlementRepository.Add(new MerchantSettlement
            {
                UserId = withdrawals.UserId,
                IsSettled = true,
                IsMinus = true,
                SettlementType = SettlementTypeEnum.Merchant_Balance,
                TradeType = TradeTypeEnum.Withdrawals,
                SettlementAmount = withdrawals.ApplyAmount,
                SettlementTime = withdrawals.ApplyTime,
                TradeNo = withdrawals.WithdrawalCode,
                ReceivablesChannelType = alipay ? ChannelTypeEnum.ALIPAYTRANSFER : ChannelTypeEnum.UNIONPAY,
                ReceivablesChannelTypeStr = alipay ? $"支付宝 {withdrawals.aliPayAccount}" : $"{withdrawals.BankName} {withdrawals.Bankcard}"
            });
            return ActionResult.Succeed(new ActionResult());
        }
    }
}

namespace DomainModel.Service.AuditService
{
    /// <summary>
    /// 工人注册申请：建待审核的师傅（尚无登录账号）和审核流程
    /// </summary>
    public class WorkerRegisterApplicationFormsProcessor
    {
        private readonly IWorkerRegisterApplicationFormsRepository formsRepository;
        private readonly IWorkerRepository workerRepository;
        private readonly IAuditStepRepository auditStepRepository;

        public WorkerRegisterApplicationFormsProcessor(IWorkerRegisterApplicationFormsRepository formsRepository, IWorkerRepository workerRepository, IAuditStepRepository auditStepRepository)
        {
            this.formsRepository = formsRepository;
            this.workerRepository = workerRepository;
            this.auditStepRepository = auditStepRepository;
        }

        public ActionResult Submit(WorkerRegisterApplicationForms form)
        {
            // Registration enters at step No 1 of the worker template. The check runs before any
            // worker is created, so a missing template changes nothing.
            AuditStep step = auditStepRepository.First(a => a.AuditTemplateId == AuditTemplateEnum.WorkerRegisterAudit && a.No == 1);
            if (step == null)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.SystemError, "工人注册审核的审核模版不存在");
            }
            // Reuses a live worker with the same phone and UserId 0, meaning one without a login
            // account yet; otherwise a new worker is created.
            Aggregate.Worker worker = workerRepository.First(a => a.PhoneNumber == form.PhoneNumber && a.UserId == 0 && !a.IsDelete)
                                      ?? new Aggregate.Worker { PhoneNumber = form.PhoneNumber, CreateTime = DateTime.Now };
            // Form fields overwrite the reused worker's name, merchant, agent, identity card and
            // work life.
            worker.Name = form.Name;
            worker.MerchantId = form.MerchantId;
            worker.AgentId = form.AgentId;
            worker.IdentityCard = form.IdentityCard;
            worker.WorkLife = form.YearsOfWorking;
            // The save runs before Id is copied into the form, so the form refers to the stored
            // worker.
            workerRepository.Save(worker);
            form.WorkerId = worker.Id;
            // The flow starts at the found step and records that step's template.
            form.AuditFlow = new AuditFlow { AuditStepNow = step, AuditTemplate = step.AuditTemplateId };
            form.ApplicationFormsStatus = ApplicationFormsStatusEnum.AwaitingAudit;
            form.ApplicationFormsCreateDate = DateTime.Now;
            form.IsDelete = false;
            formsRepository.Add(form);
            return ActionResult.Succeed(new ActionResult());
        }
    }

    /// <summary>
    /// 商户注册申请：进入商户注册审核
    /// </summary>
    public class MerchantRegisterApplicationFormsProcessor
    {
        private readonly IMerchantRegisterApplicationFormsRepository formsRepository;
        private readonly IAuditStepRepository auditStepRepository;

        public MerchantRegisterApplicationFormsProcessor(IMerchantRegisterApplicationFormsRepository formsRepository, IAuditStepRepository auditStepRepository)
        {
            this.formsRepository = formsRepository;
            this.auditStepRepository = auditStepRepository;
        }

        public ActionResult Submit(MerchantRegisterApplicationForms forms)
        {
            // Same lookup as worker registration, against the merchant template. The form is
            // stored as given, with no merchant record created here.
            AuditStep step = auditStepRepository.First(a => a.AuditTemplateId == AuditTemplateEnum.MerchantRegisterAudit && a.No == 1);
            if (step == null)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.SystemError, "商户注册审核的审核模版不存在");
            }
            forms.AuditFlow = new AuditFlow { AuditStepNow = step, AuditTemplate = step.AuditTemplateId };
            forms.ApplicationFormsStatus = ApplicationFormsStatusEnum.AwaitingAudit;
            forms.ApplicationFormsCreateDate = DateTime.Now;
            forms.IsDelete = false;
            formsRepository.Add(forms);
            return ActionResult.Succeed(new ActionResult());
        }
    }
}
