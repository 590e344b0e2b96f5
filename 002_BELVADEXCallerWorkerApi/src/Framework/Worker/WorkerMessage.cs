/*
 * Serves a worker's in-app messages: listing them, counting unread ones, marking them read and
 * deleting them. Every public method first checks the request's Token through Helper.VerifyToken,
 * which fills meta on failure, then resolves repositories or MessageProcessor from Ioc.Kernel.
 * Results go back through the return value while status goes through the ref Meta, which is set to
 * Success only once all earlier steps have passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DomainModel.Repository;
using WebApiCommon;
using DomainModel.Enum;
using DomainModel.Aggregate;
using DomainModel.Service;
using Ninject;
using Newtonsoft.Json.Linq;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;
using DomainModel.Aggregate.MessageAggregate;
using BELVADEX.Caller.DI;

namespace BELVADEX.Caller.WorkerApi.Framework.Worker
{
    public class WorkerMessage
    {
        /// <summary>
        /// Despite its name this returns the full message list, not a number. It finds the worker
        /// by the token's UserId and loads that user's non-deleted messages, newest first, each
        /// wrapped in an mMessage. It returns null on a bad token or a missing worker.
        /// </summary>
        public MessageResponse Count(dynamic acceptform, ref Meta meta)
        {
            Helper helper = new Helper();
            IToken token = helper.VerifyToken(acceptform.Token.ToString(), ref meta);
            if (token == null)
            {
                return null;
            }
            var myWorker = Ioc.Kernel.Get<IWorkerRepository>().First(x => x.UserId == token.UserId);
            if (myWorker == null)
            {
                // The error code is the enum's hash code as a string, which for an enum is its
                // numeric value.
                meta.ErrorCode = ErrorCode.Error_Get_WorkerIsNotExist.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.Error_Get_WorkerIsNotExist.GetDescriptionFromEnumValue();
                return null;
            }
            MessageResponse response = new MessageResponse();
            var messages = Ioc.Kernel.Get<IMessageRepository>().Find(x => (x.OwnerId == myWorker.UserId )&& x.IsDelete == false ).OrderByDescending(o => o.CreateDate);
            foreach (Message msg in messages)
            {
                response.Messages.Add(new mMessage(msg));
            }
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return response;
        }



        /// <summary>
        /// 获取未读消息数
        /// </summary>
        /// <param name="acceptform">{"Token":"dd5d5f4q84s84f85q5fd4g6er4"}</param>
        public int UnreadCount(dynamic acceptform, ref Meta meta)
        {
            // The null-conditional turns a missing Token property into null instead of a runtime
            // binder exception, so it falls into the Common_Error branch.
            var token1 = acceptform.Token?.ToString();
            if (string.IsNullOrEmpty(token1))
            {
                meta.ErrorCode = ErrorCode.Common_Error.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.Common_Error.GetDescriptionFromEnumValue();
                // A return of 0 also means "no unread messages", so callers must read meta to tell
                // an error from an empty result.
                return 0;
            }
            Helper helper = new Helper();
            IToken token = helper.VerifyToken(token1, ref meta);
            if (token == null)
            {
                return 0;
            }
            var myWorker = Ioc.Kernel.Get<IWorkerRepository>().First(x => x.UserId == token.UserId);
            if (myWorker == null)
            {
                meta.ErrorCode = ErrorCode.Error_Get_WorkerIsNotExist.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.Error_Get_WorkerIsNotExist.GetDescriptionFromEnumValue();
                return 0;
            }
            // Only messages that are neither deleted nor already read are counted.
            var count = Ioc.Kernel.Get<IMessageRepository>().Count(x => x.OwnerId == myWorker.UserId && x.IsDelete == false && x.IsRead == false);
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return count;
        }


        /// <summary>
        /// 设置消息为已读
        /// </summary>
        public bool SetState(dynamic acceptform, ref Meta meta)
        {
            Helper helper = new Helper();
            IToken token = helper.VerifyToken(acceptform.Token.ToString(), ref meta);
            if (token == null)
            {
                return false;
            }


            // Ids must be a JSON array, and each element is used as a message id string.
            JArray jarray = acceptform.Ids;
            // Ids that match no message, or a message owned by another user, are dropped without
            // error. For example, Ids ["a","b","c"] with "b" missing and "c" foreign leaves only
            // "a". Success is still reported even if nothing remains.
            List<Message> messages = jarray.Select(p => Ioc.Kernel.Get<IMessageRepository>().Get(p.ToString())).Where(message => message != null && message.OwnerId == token.UserId).ToList();
            Ioc.Kernel.Get<MessageProcessor>().Read(messages);

            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return true;
        }


        /// <summary>
        /// 删除消息
        /// </summary>
        public bool Del(dynamic acceptform, ref Meta meta)
        {
            Helper helper = new Helper();
            IToken token = helper.VerifyToken(acceptform.Token.ToString(), ref meta);
            if (token == null)
            {
                return false;
            }


            // The filtering is the same as in SetState, and the surviving messages go to
            // MessageProcessor.Delete.
            JArray jarray = acceptform.Ids;
            List<Message> messages = jarray.Select(p => Ioc.Kernel.Get<IMessageRepository>().Get(p.ToString())).Where(message => message != null && message.OwnerId == token.UserId).ToList();
            Ioc.Kernel.Get<MessageProcessor>().Delete(messages);

            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return true;
        }
    }
}
