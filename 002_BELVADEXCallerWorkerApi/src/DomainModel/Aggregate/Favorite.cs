using System;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 客户对服务商（师傅、商户）的标记
    /// </summary>
    public abstract class ClientMark
    {
        public int Id { get; set; }

        public int ClientId { get; set; }

        /// <summary>师傅Id 或 商户Id</summary>
        public int OwnerId { get; set; }

        /// <summary>服务商类型：师傅、商户</summary>
        public UserType OwnerType { get; set; }

        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 客户收藏
    /// </summary>
    public class Favorite : ClientMark
    {
    }

    /// <summary>
    /// 客户点赞
    /// </summary>
    public class Praise : ClientMark
    {
    }
}
