/*
 * Holds the money records for users: an Account with available and frozen balances, AccountDetail
 * ledger rows, saved payout accounts in UserAccountInfo, AccountWithdrawals applications and
 * WorkerSettlement income and expense rows. None of the classes has behaviour. They refer to each
 * other through integer ids, and a withdrawal reaches its approval process through AuditFlowId and
 * the AuditFlow navigation property. Amount signs differ by class: AccountDetail.Money carries its
 * own sign, while WorkerSettlement keeps a positive amount and puts the direction in IsMinus.
 */
using System;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 余额账户（每个用户一个）
    /// </summary>
    public partial class Account
    {
        public int Id { get; set; }

        /// <summary>
        /// Nothing in this class stops two Account rows from sharing a UserId, so one account per
        /// user has to be kept by whoever creates accounts.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>可用余额</summary>
        public decimal Balance { get; set; }

        /// <summary>冻结金额（提现中）</summary>
        public decimal BalanceLock { get; set; }
    }

    /// <summary>
    /// 账户流水
    /// </summary>
    public partial class AccountDetail
    {
        public int Id { get; set; }

        public int AccountId { get; set; }

        /// <summary>流水号（提现时为提现单号）</summary>
        public string Code { get; set; }

        public DateTime Time { get; set; }

        /// <summary>
        /// Uses the same SettlementTypeEnum as WorkerSettlement.SettlementType and
        /// MerchantSettlement.SettlementType, so ledger rows and settlement rows are classified
        /// with the same values.
        /// </summary>
        public SettlementTypeEnum OperateType { get; set; }

        /// <summary>金额，支出为负</summary>
        public decimal Money { get; set; }

        public string Remark { get; set; }

        public int OwnerId { get; set; }

        public int OperateOwnerId { get; set; }
    }

    /// <summary>
    /// 用户提现账号（支付宝或银行卡）
    /// </summary>
    public partial class UserAccountInfo
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public UserGetMoneyTypeEnum AccountType { get; set; }

        /// <summary>账号（支付宝账号或银行卡号）</summary>
        public string AccountCode { get; set; }

        /// <summary>提现实名</summary>
        public string Realname { get; set; }

        /// <summary>开户银行</summary>
        public string BankName { get; set; }

        /// <summary>开户城市码</summary>
        public string BankCity { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 提现申请
    /// </summary>
    public partial class AccountWithdrawals
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public UserType UserType { get; set; }

        /// <summary>提现单号</summary>
        public string WithdrawalCode { get; set; }

        public decimal ApplyAmount { get; set; }

        public DateTime ApplyTime { get; set; }

        public ApplyStatusEnum ApplyStatus { get; set; }

        /// <summary>
        /// Uses the same enum as UserAccountInfo.AccountType. The record carries both bank-card
        /// fields and aliPay fields side by side.
        /// </summary>
        public UserGetMoneyTypeEnum UserGetMoneyType { get; set; }

        /// <summary>银行卡号</summary>
        public string Bankcard { get; set; }

        public string BankName { get; set; }

        public string aliPayAccount { get; set; }

        public string aliPayRealname { get; set; }

        /// <summary>提现失败（取消）原因</summary>
        public string CancelReason { get; set; }

        /// <summary>
        /// Nullable, so an application can be stored with no audit flow. AuditFlow is the
        /// navigation property for the same link.
        /// </summary>
        public int? AuditFlowId { get; set; }

        public AuditFlow AuditFlow { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 师傅结算记录（收支记录）
    /// </summary>
    public partial class WorkerSettlement
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public SettlementTypeEnum SettlementType { get; set; }

        /// <summary>结算金额（正数，方向看 IsMinus）</summary>
        public decimal? SettlementAmount { get; set; }

        /// <summary>是否支出</summary>
        public bool IsMinus { get; set; }

        /// <summary>
        /// Nullable, unlike CreationTime, so a settlement row can exist without a settlement time.
        /// </summary>
        public DateTime? SettlementTime { get; set; }

        public DateTime CreationTime { get; set; }

        /// <summary>交易单号（提现时为提现单号）</summary>
        public string TradeNo { get; set; }

        /// <summary>结算说明</summary>
        public string Remark { get; set; }

        public int? ServiceTypeId { get; set; }

        /// <summary>客户（Client.Id）</summary>
        public int? ClientId { get; set; }

        public bool IsDelete { get; set; }
    }
}
