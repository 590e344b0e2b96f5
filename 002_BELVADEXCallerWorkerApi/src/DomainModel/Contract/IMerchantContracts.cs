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

}
