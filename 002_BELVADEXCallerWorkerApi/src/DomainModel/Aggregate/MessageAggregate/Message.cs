/*
 * Stores one message sent to a user, with a link target, a type, and read and delete flags.
 */
using System;
using DomainModel.Contract;
using DomainModel.Enum;

namespace DomainModel.Aggregate.MessageAggregate
{
    /// <summary>
    /// 消息
    /// </summary>
    public partial class Message : IMessage
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public DateTime CreateDate { get; set; }

        /// <summary>跳转参数</summary>
        public string Link { get; set; }

        public LinkTypeEnum LinkTypeEnum { get; set; }

        public MessageTypeEnum MessageTypeEnum { get; set; }

        /// <summary>
        /// Starts false, as bool fields do, so a new message counts as unread.
        /// </summary>
        public bool IsRead { get; set; }

        /// <summary>接收人（User.UserId）</summary>
        public int OwnerId { get; set; }

        public bool IsDelete { get; set; }
    }
}
