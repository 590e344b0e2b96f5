/*
 * Reports an account's balance, locked balance and status as strings. The wrapper creates an empty
 * mAccount whose properties stay null until set.
 */
using DomainModel.Contract;
using System;
using System.Web;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 阿拉丁币返回对象
    /// </summary>
    public class AccountInfoResponse
    {
        public AccountInfoResponse ()
        {
            AccountInfo = new mAccount();
        }

        public mAccount AccountInfo
        {
            get;
            set;
        }
    }

    public class mAccount
    {
        public mAccount()
        { }
        /// <summary>
        /// Balances are converted with Convert.ToString, and the status becomes its enum
        /// description through EnumHelper rather than the enum name.
        /// </summary>
        public mAccount(IAccount account)
        {
            Balance = Convert.ToString(account.Balance);
            BalanceLock = Convert.ToString(account.BalanceLock);
            Status = EnumHelper.GetDescriptionFromEnumValue(account.Status);
        }

        public string  Balance
        {
            get;
            set;
        }

        public string BalanceLock
        {
            get;
            set;
        }

        public string Status
        {
            get;
            set;
        }
    }
}
