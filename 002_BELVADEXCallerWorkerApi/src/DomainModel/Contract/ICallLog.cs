/*
 * Read-only call record: owner, time, client id and phone, whether the call connected, and its
 * duration.
 */
using System;

namespace DomainModel.Contract
{
    /// <summary>
    /// 通话记录
    /// </summary>
    public interface ICallLog
    {
        int Id { get; }

        int OwnerId { get; }

        DateTime Date { get; }

        int ClientUserId { get; }

        string ClientPhoneNumber { get; }

        bool PutThrough { get; }

        int CallDuration { get; }
    }
}
