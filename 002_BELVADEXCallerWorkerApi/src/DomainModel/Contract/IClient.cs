/*
 * Read-only client contract with ids, nickname, phone and head portrait, plus a picture contract
 * exposing only a name.
 */
namespace DomainModel.Contract
{
    /// <summary>
    /// 客户
    /// </summary>
    public interface IClient
    {
        int Id { get; }

        int UserId { get; }

        string NickName { get; }

        string PhoneNumber { get; }

        IPicture HeadPortrait { get; }
    }

    /// <summary>
    /// 图片
    /// </summary>
    public interface IPicture
    {
        string Name { get; }
    }
}
