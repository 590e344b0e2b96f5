using System;

namespace DomainModel.Contract
{
    /// <summary>
    /// 用户
    /// </summary>
    public interface IUser
    {
        int UserId { get; }
    }

    /// <summary>
    /// 服务类型
    /// </summary>
    public interface IServiceType
    {
        int Id { get; }
    }

    /// <summary>
    /// 通话记录
    /// </summary>
    public interface ICallLog
    {
        int Id { get; }

        DateTime Date { get; }

        int ClientUserId { get; }

        string ClientPhoneNumber { get; }

        bool PutThrough { get; }

        int CallDuration { get; }
    }
}
