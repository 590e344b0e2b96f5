/*
 * Read-only service type contract exposing only an id and a name.
 */
namespace DomainModel.Contract
{
    /// <summary>
    /// 服务类型
    /// </summary>
    public interface IServiceType
    {
        int Id { get; }

        string Name { get; }
    }
}
