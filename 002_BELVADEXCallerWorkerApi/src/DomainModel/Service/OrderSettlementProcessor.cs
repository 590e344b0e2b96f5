/*
 * Settles a finished, paid order of an individual worker once, and books the money movements
 * through AccountBook. SettleOrder returns success without doing anything when the order is not
 * finished, is unpaid, has a provider other than a worker, or already has a live settlement. For
 * online payment it credits the worker's income to the balance. For offline payment the worker
 * already holds the money, so only the platform fee is debited and the income is recorded without
 * touching the balance. Each call to AccountBook.Book updates one account balance and writes one
 * account detail and one worker settlement.
 */
using System;
using System.Linq;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 订单结算：个人师傅的订单完工且支付后，线上支付的收入记入师傅余额，线下收款的扣除平台服务费
    /// </summary>
    public class OrderSettlementProcessor : IOrderSettlementProcessor
    {
        private readonly IWorkerRepository workerRepository;
        private readonly IWorkerSettlementRepository settlementRepository;
        private readonly ServiceOrderProcessor orderProcessor;
        private readonly AccountBook accountBook;

        public OrderSettlementProcessor(IWorkerRepository workerRepository, IWorkerSettlementRepository settlementRepository, ServiceOrderProcessor orderProcessor, AccountBook accountBook)
        {
            this.workerRepository = workerRepository;
            this.settlementRepository = settlementRepository;
            this.orderProcessor = orderProcessor;
            this.accountBook = accountBook;
        }

        public ActionResult SettleOrder(ServiceOrder order)
        {
            // WaitConfirm and Comfirmed count as finished; other statuses leave the order for a
            // later call.
            bool finished = order.Status == OrderStatusEnum.WaitConfirm || order.Status == OrderStatusEnum.Comfirmed;
            bool paid = order.IsPayOff || order.PaymentRecord?.IsSuccess == true;
            if (!finished || !paid || order.ServiceProviderType != UserTypeEnum.Worker)
            {
                return ActionResult.Succeed(new ActionResult());
            }
            // Guards against double settlement: any non-deleted settlement linked to this order id
            // ends the call with success.
            if (settlementRepository.First(x => !x.IsDelete && x.OrderId == order.Id) != null)
            {
                return ActionResult.Succeed(new ActionResult());
            }
            var worker = workerRepository.First(x => x.UserId == order.ServiceProviderId);
            if (worker == null)
            {
                return ServiceOrderProcessor.Fail(ErrorCode.WORKER_NO_EXIST, "订单的师傅不存在");
            }
            // Income comes from ServiceOrderProcessor; a null result becomes 0.
            decimal income = orderProcessor.ServiceProviderIncome(order, worker) ?? 0;
            WorkerSettlement settlement;
            if (order.IsPayOffline)
            {
                //线下收款：师傅已收全款，余额扣除平台服务费；订单的结算记录记师傅的收入，不入余额
                decimal fee = Math.Max((order.FinalPrice ?? order.TotalPrice ?? 0) - income, 0);
                // Book also adds its own settlement row for this fee, and that row is not linked
                // to the order.
                accountBook.Book(worker.UserId, SettlementTypeEnum.OrderIncome, fee, true, order.OrderCode, $"{order.ServiceType?.Name}订单线下收款，扣除平台服务费");
                settlement = new WorkerSettlement
                {
                    UserId = worker.UserId,
                    SettlementType = SettlementTypeEnum.OrderIncome,
                    SettlementAmount = income,
                    SettlementTime = DateTime.Now,
                    CreationTime = DateTime.Now,
                    TradeNo = order.OrderCode,
                    Remark = $"{order.ServiceType?.Name}订单线下收款收入"
                };
            }
            else
            {
                // Online path: the settlement returned by Book is reused, so the order links set
                // below land on the row Book already added.
                settlement = accountBook.Book(worker.UserId, SettlementTypeEnum.OrderIncome, income, false, order.OrderCode, $"{order.ServiceType?.Name}订单收入");
            }
            settlement.Order = order;
            settlement.OrderId = order.Id;
            settlement.ServiceTypeId = order.ServiceType?.Id;
            settlement.ClientId = order.Client?.Id;
            // This saves the order-linked row that the guard above finds on later calls.
            settlementRepository.Save(settlement);
            return ActionResult.Succeed(new ActionResult());
        }
    }

    /// <summary>
    /// 记账：改余额，记账户流水和师傅收支记录
    /// </summary>
    public class AccountBook
    {
        private readonly IAccountRepository accountRepository;
        private readonly IAccountDetailRepository detailRepository;
        private readonly IWorkerSettlementRepository settlementRepository;

        public AccountBook(IAccountRepository accountRepository, IAccountDetailRepository detailRepository, IWorkerSettlementRepository settlementRepository)
        {
            this.accountRepository = accountRepository;
            this.detailRepository = detailRepository;
            this.settlementRepository = settlementRepository;
        }

        /// <summary>
        /// 记一笔：amount 为正数，isMinus 为支出
        /// </summary>
        public WorkerSettlement Book(int userId, SettlementTypeEnum type, decimal amount, bool isMinus, string code, string remark, AccountDetail detail = null)
        {
            // A missing account is created and added before the balance change, so the first
            // booking for a user starts from the default balance.
            var account = accountRepository.First(x => x.UserId == userId);
            if (account == null)
            {
                account = new Account { UserId = userId };
                accountRepository.Add(account);
            }
            // amount is expected to be positive, and the sign comes from isMinus. For example, 40
            // with isMinus true lowers Balance by 40.
            account.Balance += isMinus ? -amount : amount;
            accountRepository.Save(account);

            // A passed detail keeps its own code, time and remark, but AccountId, OperateType and
            // Money are always overwritten.
            detail = detail ?? new AccountDetail { Code = code, Time = DateTime.Now, Remark = remark, OwnerId = userId, OperateOwnerId = userId };
            detail.AccountId = account.Id;
            detail.OperateType = type;
            // Detail Money is signed, while the settlement below stores the unsigned amount plus
            // the IsMinus flag.
            detail.Money = isMinus ? -amount : amount;
            detailRepository.Add(detail);

            var settlement = new WorkerSettlement
            {
                UserId = userId,
                SettlementType = type,
                SettlementAmount = amount,
                IsMinus = isMinus,
                SettlementTime = DateTime.Now,
                CreationTime = DateTime.Now,
                TradeNo = code,
                Remark = remark
            };
            settlementRepository.Add(settlement);
            return settlement;
        }
    }
}
