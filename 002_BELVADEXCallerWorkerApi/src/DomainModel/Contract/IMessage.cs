/*
 * Read-only message contract: title, content, creation time, a link with its link type, a message
 * type and a read flag.
 */
using System;
using DomainModel.Enum;

namespace DomainModel.Contract
{
    /// <summary>
    /// 消息
    /// </summary>
    public interface IMessage
    {
        int Id { get; }

        string Title { get; }

        string Content { get; }

        DateTime CreateDate { get; }

        string Link { get; }

        LinkTypeEnum LinkTypeEnum { get; }

        MessageTypeEnum MessageTypeEnum { get; }

        bool IsRead { get; }
    }
}
