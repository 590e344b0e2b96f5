/*
 * Defines a client with a head portrait picture and exposes that picture through IClient.
 */
using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 客户
    /// </summary>
    public partial class Client : IClient
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public string NickName { get; set; }

        public string PhoneNumber { get; set; }

        public int? HeadPortraitId { get; set; }

        public ClientPicture HeadPortrait { get; set; }

        /// <summary>
        /// Explicit implementation: IClient callers see the same HeadPortrait object typed as
        /// IPicture, while the class keeps the concrete ClientPicture type.
        /// </summary>
        IPicture IClient.HeadPortrait => HeadPortrait;
    }

    /// <summary>
    /// 客户头像
    /// </summary>
    public class ClientPicture : IPicture
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
