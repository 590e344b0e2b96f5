// Stand-in for the GeTui push SDK (com.igetui.api.openservice.payload): the iOS (APNs) payload parts.
using System.Collections.Generic;

namespace com.igetui.api.openservice.payload
{
    public class APNPayload
    {
        public object AlertMsg { get; set; }

        public int Badge { get; set; }

        public int ContentAvailable { get; set; }

        public string Category { get; set; }

        public string Sound { get; set; }

        public Dictionary<string, object> CustomMsg { get; } = new Dictionary<string, object>();

        public void addCustomMsg(string key, object value)
        {
            CustomMsg[key] = value;
        }
    }

    public class SimpleAlertMsg
    {
        private readonly string alertMsg;

        public SimpleAlertMsg(string alertMsg)
        {
            this.alertMsg = alertMsg;
        }

        public override string ToString()
        {
            return alertMsg;
        }
    }

    public class DictionaryAlertMsg
    {
        public string Body { get; set; }
        public string ActionLocKey { get; set; }
        public string LocKey { get; set; }
        public string LaunchImage { get; set; }
        public string Title { get; set; }
        public string TitleLocKey { get; set; }
        public List<string> LocArgs { get; } = new List<string>();
        public List<string> TitleLocArgs { get; } = new List<string>();

        public void addLocArg(string arg)
        {
            LocArgs.Add(arg);
        }

        public void addTitleLocArg(string arg)
        {
            TitleLocArgs.Add(arg);
        }

        public override string ToString()
        {
            return Title + " " + Body;
        }
    }
}
