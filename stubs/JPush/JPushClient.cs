// Stand-in for the JPush SDK (cn.jpush.api.JPushClient and cn.jpush.api.push.MessageResult). Instead of
// calling the push host, SendPush records the notification for each receiver in App_Data/outbox.log.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using cn.jpush.api.push;
using cn.jpush.api.push.mode;

namespace cn.jpush.api
{
    public class JPushClient
    {
        private readonly string appKey;
        private readonly string masterSecret;

        public JPushClient(string appKey, string masterSecret)
        {
            this.appKey = appKey;
            this.masterSecret = masterSecret;
        }

        public MessageResult SendPush(PushPayload payload)
        {
            if (string.IsNullOrEmpty(appKey) || string.IsNullOrEmpty(masterSecret))
                throw new InvalidOperationException("JPush: app key and master secret are required");
            var n = payload.notification;
            string text = string.Join(" ", new[] { n?.AndroidNotification?.title, n?.AndroidNotification?.alert as string }.Where(s => !string.IsNullOrEmpty(s)));
            string to = payload.audience.isAll ? "all:" + appKey : string.Join(",", payload.audience.registration_id);
            Stubs.Outbox.Write("JPush", to, text);
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(appKey + to + text + DateTime.Now.Ticks));
                // msg_id is made up here from a hash of key, receivers, text and time, with the
                // sign bit cleared; JPush returns the id its service assigns.
                return new MessageResult { msg_id = BitConverter.ToInt64(hash, 0) & long.MaxValue, sendno = payload.options.sendno };
            }
        }
    }
}

namespace cn.jpush.api.push
{
    public class MessageResult
    {
        public long msg_id { get; set; }

        public int sendno { get; set; }
    }
}
