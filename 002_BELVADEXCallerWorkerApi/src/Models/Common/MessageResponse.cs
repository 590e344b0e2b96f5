/*
 * Maps messages into string rows for a message list and also defines the unread total response.
 * MessageResponse's list starts empty.
 */
using DomainModel.Contract;
using System.Collections.Generic;
using System.Web;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    public class MessageResponse
    {
        public MessageResponse()
        {
            Messages = new List<mMessage>();
        }
        public List<mMessage> Messages { get; set; }
    }
    public class UnreadResponse
    {
        public UnreadResponse()
        {

        }

        public string UnreadTotal { get; set; }
    }
    public class mMessage
    {
        public mMessage()
        { }
        public mMessage(IMessage message)
        {
            Id = message.Id.ToString();
            Title = message.Title;
            Content = message.Content;
            Date = message.CreateDate.ConvertDateTime();
            // GetHashCode on an int-backed enum yields its numeric value, so a link type valued 2
            // is sent as "2". MessageType is encoded the same way.
            JumpCode = message.LinkTypeEnum.GetHashCode().ToString();
            JumpParam = message.Link;
            MessageType = message.MessageTypeEnum.GetHashCode().ToString();
            IsRead = message.IsRead ? "1" : "0";
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Date { get; set; }
        public string JumpCode { get; set; }
        public string JumpParam { get; set; }
        public string MessageType { get; set; }
        public string IsRead { get; set; }
    }
}
