/*
 * Adds the applicant and withdrawal type to AccountWithdrawals. Also defines a merchant's account
 * period with its settlement dates and the four balances it tracks.
 */
using System;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class AccountWithdrawals
    {
        /// <summary>申请人</summary>
        public User ApplyUser { get; set; }

        public UserAccountTypeEnum WithdrawalsType { get; set; }
    }

    /// <summary>
    /// 商户账期（余额）
    /// </summary>
    public class AccountPeriod
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public UserType UserType { get; set; }

        public bool IsDelete { get; set; }

        public bool IsSettled { get; set; }

        public DateTime PeriodStartTime { get; set; }

        public DateTime PeriodEndTime { get; set; }

        /// <summary>
        /// Nullable, so a period that has not been settled can leave it empty.
        /// </summary>
        public DateTime? SettlementTime { get; set; }

        /// <summary>可提现余额</summary>
        public decimal CanWithdrawBalance { get; set; }

        /// <summary>保证金余额</summary>
        public decimal AssuranceBalance { get; set; }

        /// <summary>冻结金额</summary>
        public decimal LockedBalance { get; set; }

        /// <summary>待结算金额</summary>
        public decimal SettlementBalance { get; set; }
    }
}
