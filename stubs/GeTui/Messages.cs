// Stand-in for the GeTui push SDK (com.igetui.api.openservice.igetui): the message types and Target.
using System.Collections.Generic;
using com.igetui.api.openservice.igetui.template;

namespace com.igetui.api.openservice.igetui
{
    public abstract class Message
    {
        public bool IsOffline { get; set; }

        public long OfflineExpireTime { get; set; }

        public ITemplate Data { get; set; }
    }

    public class SingleMessage : Message
    {
    }

    public class ListMessage : Message
    {
    }

    public class AppMessage : Message
    {
        public List<string> AppIdList { get; set; }

        public List<string> PhoneTypeList { get; set; }

        public List<string> ProvinceList { get; set; }

        public List<string> TagList { get; set; }
    }

    public class Target
    {
        public string appId { get; set; }

        public string clientId { get; set; }

        public string alias { get; set; }
    }
}
