/*
 * Read-only worker contract of ids, user type and name; Worker implements it.
 */
using DomainModel.Enum;

namespace DomainModel.Contract
{
    /// <summary>
    /// 师傅
    /// </summary>
    public interface IWorker
    {
        int Id { get; }

        int UserId { get; }

        UserType UserType { get; }

        string Name { get; }
    }
}
