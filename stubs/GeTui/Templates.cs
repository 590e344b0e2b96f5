// Stand-in for the GeTui push SDK (com.igetui.api.openservice.igetui.template): the push templates.
// ToString gives the text a receiver would see, which the IGtPush stand-in records.
using com.igetui.api.openservice.payload;

namespace com.igetui.api.openservice.igetui.template
{
    public interface ITemplate
    {
    }

    public abstract class BaseTemplate : ITemplate
    {
        public string AppId { get; set; }

        public string AppKey { get; set; }

        public string TransmissionType { get; set; }

        public string TransmissionContent { get; set; }

        protected APNPayload apnInfo;
        protected string pushInfoMessage;
        protected string durationBegin;
        protected string durationEnd;

        public void setAPNInfo(APNPayload payload)
        {
            apnInfo = payload;
        }

        /// <summary>
        /// Only the message text is kept; the other arguments, which the GeTui SDK puts into the
        /// iOS push info, are dropped here, and TransmissionTemplate.ToString falls back to this
        /// text when no APN payload is set.
        /// </summary>
        public void setPushInfo(string actionLocKey, int badge, string message, string sound, string payload, string locKey, string locArgs, string launchImage)
        {
            pushInfoMessage = message;
        }

        public void setDuration(string begin, string end)
        {
            durationBegin = begin;
            durationEnd = end;
        }
    }

    public class NotificationTemplate : BaseTemplate
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Logo { get; set; }

        public string LogoURL { get; set; }

        public bool IsRing { get; set; }

        public bool IsVibrate { get; set; }

        public bool IsClearable { get; set; }

        public override string ToString()
        {
            return Title + " " + Text + " " + TransmissionContent;
        }
    }

    public class LinkTemplate : BaseTemplate
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Logo { get; set; }

        public string LogoURL { get; set; }

        public string Url { get; set; }

        public bool IsRing { get; set; }

        public bool IsVibrate { get; set; }

        public bool IsClearable { get; set; }

        public override string ToString()
        {
            return Title + " " + Text + " " + Url;
        }
    }

    public class NotyPopLoadTemplate : BaseTemplate
    {
        public string NotyTitle { get; set; }
        public string NotyContent { get; set; }
        public string NotyIcon { get; set; }
        public string LogoURL { get; set; }
        public string PopTitle { get; set; }
        public string PopContent { get; set; }
        public string PopImage { get; set; }
        public string PopButton1 { get; set; }
        public string PopButton2 { get; set; }
        public string LoadTitle { get; set; }
        public string LoadIcon { get; set; }
        public string LoadUrl { get; set; }
        public bool IsActived { get; set; }
        public bool IsAutoInstall { get; set; }
        public bool IsBelled { get; set; }
        public bool IsVibrationed { get; set; }
        public bool IsCleared { get; set; }

        public override string ToString()
        {
            return NotyTitle + " " + NotyContent + " " + LoadUrl;
        }
    }

    public class TransmissionTemplate : BaseTemplate
    {
        public override string ToString()
        {
            return (apnInfo?.AlertMsg?.ToString() ?? pushInfoMessage) + " " + TransmissionContent;
        }
    }
}
