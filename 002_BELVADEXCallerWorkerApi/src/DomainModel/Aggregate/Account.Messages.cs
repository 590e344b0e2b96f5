/*
 * Gives Account a status and its list of account details, exposed to the IAccount contract.
 */
using System.Collections.Generic;
using DomainModel.Contract;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Account : IAccount
    {
        /// <summary>账户状态</summary>
        public AccountStatusEnum Status { get; set; }

        /// <summary>账户流水（按流水的 AccountId 关联）</summary>
        public List<AccountDetail> AccountDetails { get; set; } = new List<AccountDetail>();

        /// <summary>
        /// Exposes the same list through covariance as IEnumerable&lt;IAccountDetail&gt;, so
        /// additions to AccountDetails show through the interface. The list starts empty, not null.
        /// </summary>
        IEnumerable<IAccountDetail> IAccount.AccountDetails => AccountDetails;
    }

    public partial class AccountDetail : IAccountDetail
    {
    }
}
