// Stand-in for the GeTui push SDK (com.igetui.api.openservice): IGtPush, IBatch/BatchImpl and
// RequestException. Instead of calling the push host, each push is recorded in App_Data/outbox.log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.igetui.api.openservice.igetui;

namespace com.igetui.api.openservice
{
    public class IGtPush
    {
        private readonly string appKey;

        /// <summary>
        /// The host and master secret are ignored here, unlike the GeTui SDK, which uses them to
        /// reach and authenticate with the push service.
        /// </summary>
        public IGtPush(string host, string appKey, string masterSecret)
        {
            this.appKey = appKey;
        }

        public string pushMessageToApp(AppMessage message)
        {
            if (string.IsNullOrEmpty(appKey)) return Result("AppKeyError", null);
            string to = "app:" + string.Join("|", message.AppIdList) + "/" + string.Join("|", message.PhoneTypeList);
            Stubs.Outbox.Write("GeTui", to, message.Data?.ToString());
            return Result("ok", TaskId(to, message));
        }

        public string pushMessageToSingle(SingleMessage message, Target target)
        {
            return pushMessageToSingle(message, target, null);
        }

        public string pushMessageToSingle(SingleMessage message, Target target, string requestId)
        {
            if (string.IsNullOrEmpty(appKey)) return Result("AppKeyError", null);
            string to = target.clientId ?? "alias:" + target.alias;
            Stubs.Outbox.Write("GeTui", to, message.Data?.ToString());
            return Result("ok", TaskId(to, message));
        }

        /// <summary>Uploads list content: the content id names the message for pushMessageToList.</summary>
        public string getContentId(ListMessage message)
        {
            // The id is made locally and kept only in this object's dictionary; the SDK gets it
            // from the service after uploading the message.
            string id = TaskId("list", message);
            contents[id] = message;
            return id;
        }

        public string pushMessageToList(string contentId, List<Target> targets)
        {
            if (string.IsNullOrEmpty(appKey)) return Result("AppKeyError", null);
            if (!contents.TryGetValue(contentId, out ListMessage message)) return Result("TaskIdError", null);
            foreach (var target in targets)
                Stubs.Outbox.Write("GeTui", target.clientId ?? "alias:" + target.alias, message.Data?.ToString());
            return Result("ok", contentId);
        }

        private readonly Dictionary<string, ListMessage> contents = new Dictionary<string, ListMessage>();

        private static string Result(string result, string taskId)
        {
            return taskId == null ? "{\"result\":\"" + result + "\"}" : "{\"result\":\"" + result + "\",\"taskId\":\"" + taskId + "\"}";
        }

        /// <summary>
        /// Task ids are made up here from a hash of key, receiver, text and current time; the SDK
        /// returns the id the service assigns.
        /// </summary>
        private string TaskId(string to, Message message)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(appKey + to + message.Data + DateTime.Now.Ticks));
                return "OSS-" + string.Concat(hash.Take(8).Select(b => b.ToString("X2")));
            }
        }
    }

    public interface IBatch
    {
        void add(SingleMessage message, Target target);

        string submit();

        string retry();
    }

    /// <summary>Collects single pushes and sends them together on submit.</summary>
    public class BatchImpl : IBatch
    {
        private readonly IGtPush push;
        private readonly List<KeyValuePair<SingleMessage, Target>> items = new List<KeyValuePair<SingleMessage, Target>>();

        public BatchImpl(string appKey, IGtPush push)
        {
            this.push = push;
        }

        public void add(SingleMessage message, Target target)
        {
            // The template is taken as it is now: callers reuse one message object for several targets.
            var copy = new SingleMessage { IsOffline = message.IsOffline, OfflineExpireTime = message.OfflineExpireTime, Data = message.Data };
            items.Add(new KeyValuePair<SingleMessage, Target>(copy, target));
        }

        public string submit()
        {
            var results = items.Select(i => push.pushMessageToSingle(i.Key, i.Value)).ToList();
            items.Clear();
            return "[" + string.Join(",", results) + "]";
        }

        public string retry()
        {
            return submit();
        }
    }

    public class RequestException : Exception
    {
        public RequestException(string requestId, string message) : base(message)
        {
            RequestId = requestId;
        }

        public string RequestId { get; }
    }
}
