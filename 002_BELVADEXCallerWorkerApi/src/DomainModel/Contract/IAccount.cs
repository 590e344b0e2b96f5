/*
 * Read-only contracts for a balance account and its records. The account exposes a balance, a
 * locked amount, a status and its detail records; each detail carries a SettlementTypeEnum
 * operation type, an amount, a time and two owner ids.
 */
using System;
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Contract
{
    /// <summary>
    /// 余额账户
    /// </summary>
    public interface IAccount
    {
        decimal Balance { get; }

        decimal BalanceLock { get; }

        AccountStatusEnum Status { get; }

        IEnumerable<IAccountDetail> AccountDetails { get; }
    }

    /// <summary>
    /// 账户流水
    /// </summary>
    public interface IAccountDetail
    {
        int Id { get; }

        string Code { get; }

        DateTime Time { get; }

        SettlementTypeEnum OperateType { get; }

        decimal Money { get; }

        string Remark { get; }

        int OwnerId { get; }

        int OperateOwnerId { get; }
    }
}
