// Stand-in for the JPush SDK (cn.jpush.api.push.mode and cn.jpush.api.push.notification): the push payload,
// platform, audience, message and notification parts that the library fills in.
using System.Collections.Generic;
using System.Linq;
using cn.jpush.api.push.notification;

namespace cn.jpush.api.push.mode
{
    public class PushPayload
    {
        public Platform platform { get; set; }

        public Audience audience { get; set; }

        public Notification notification { get; set; }

        public Message message { get; set; }

        public Options options { get; set; } = new Options();
    }

    public class Options
    {
        public int sendno { get; set; }

        public bool apns_production { get; set; }
    }

    public class Platform
    {
        public bool allPlatform { get; private set; }

        public static Platform all()
        {
            return new Platform { allPlatform = true };
        }
    }

    public class Audience
    {
        public bool isAll { get; private set; }

        public List<string> registration_id { get; private set; } = new List<string>();

        public static Audience all()
        {
            return new Audience { isAll = true };
        }

        public static Audience s_registrationId(HashSet<string> ids)
        {
            return new Audience { registration_id = ids.ToList() };
        }
    }

    public class Message
    {
        public string msg_content { get; private set; }

        public static Message content(string msgContent)
        {
            return new Message { msg_content = msgContent };
        }
    }
}

namespace cn.jpush.api.push.notification
{
    public class Notification
    {
        public IosNotification IosNotification { get; set; }

        public AndroidNotification AndroidNotification { get; set; }
    }

    public abstract class PlatformNotification
    {
        public object alert { get; protected set; }

        public Dictionary<string, object> extras { get; } = new Dictionary<string, object>();

        public void AddExtra(string key, string value)
        {
            extras.Add(key, value);
        }
    }

    public class IosNotification : PlatformNotification
    {
        public string sound { get; private set; }

        public IosNotification setAlert(object alert)
        {
            this.alert = alert;
            return this;
        }

        public IosNotification setSound(string sound)
        {
            this.sound = sound;
            return this;
        }
    }

    public class AndroidNotification : PlatformNotification
    {
        public string title { get; private set; }

        public AndroidNotification setAlert(string alert)
        {
            this.alert = alert;
            return this;
        }

        public AndroidNotification setTitle(string title)
        {
            this.title = title;
            return this;
        }
    }
}
