/*
 * Wraps the GeTui push SDK in two steps: a builder method makes a message template, and a push
 * method sends it to a whole app, one client, or a list of clients. Each builder returns the
 * template through the IAdapter interface, and each push method casts it back to the SDK's
 * ITemplate. APPID, APPKEY and MASTERSECRET are shared state and must be set before any builder or
 * push call. Builders copy APPID and APPKEY into the template when they run, so later changes to
 * these properties do not affect templates already built. Each push call creates its own IGtPush
 * client from HOST, APPKEY and MASTERSECRET.
 */
using com.igetui.api.openservice;
using com.igetui.api.openservice.igetui;
using com.igetui.api.openservice.igetui.template;
using com.igetui.api.openservice.payload;
using System.Collections.Generic;

namespace BELVADEX.Caller.Framework.Push
{
    public class GeTuiPush : IPush
    {
        public string APPID { get; set; }

        public string APPKEY { get; set; }

        public string MASTERSECRET { get; set; }

        /// <summary>
        /// Default endpoint used by every push method unless HOST is assigned first.
        /// </summary>
        private string _host = "http://sdk.open.api.igexin.com/apiex.htm";

        public string HOST { get { return _host; } set { _host = value; } }

        /// <summary>
        /// Each adapter subclass exposes the SDK base class's AppId and AppKey through explicit
        /// IAdapter members. Because they also derive from the SDK template classes, the cast to
        /// ITemplate in the push methods succeeds for objects built here.
        /// </summary>
        public class AdapterNotificationTemplate : NotificationTemplate, IAdapter
        {
            string IAdapter.AppId { get { return base.AppId; } set { base.AppId = value; } }
            string IAdapter.AppKey { get { return base.AppKey; } set { base.AppKey = value; } }
        }
        public class AdapterLinkTemplate : LinkTemplate, IAdapter
        {
            string IAdapter.AppId { get { return base.AppId; } set { base.AppId = value; } }
            string IAdapter.AppKey { get { return base.AppKey; } set { base.AppKey = value; } }
        }
        public class AdapterNotyPopLoadTemplate : NotyPopLoadTemplate, IAdapter
        {
            string IAdapter.AppId { get { return base.AppId; } set { base.AppId = value; } }
            string IAdapter.AppKey { get { return base.AppKey; } set { base.AppKey = value; } }
        }
        public class AdapterTransmissionTemplate : TransmissionTemplate, IAdapter
        {
            string IAdapter.AppId { get { return base.AppId; } set { base.AppId = value; } }
            string IAdapter.AppKey { get { return base.AppKey; } set { base.AppKey = value; } }
        }

        /// <summary>
        /// Push消息到APP
        /// </summary>
        /// <param name="template">推送类型</param>
        /// <param name="appIdList">AppID列表</param>
        /// <param name="phoneTypeList">手机类型 [ android ios ]</param>
        /// <param name="provinceList">省编码方式 </param>
        /// <param name="tagList">标签</param>
        /// <returns></returns>
        public string PushMessageToApp(IAdapter template, List<string> appIdList, List<string> phoneTypeList, List<string> provinceList, List<string> tagList)
        {
            // A new client is built on every call, so HOST and the keys are read at send time
            // rather than when the template was made.
            IGtPush push = new IGtPush(HOST, APPKEY, MASTERSECRET);
            // 定义"AppMessage"类型消息对象,设置消息内容模板、发送的目标App列表、是否支持离线发送、以及离线消息有效期(单位毫秒)
            AppMessage message = new AppMessage()
            {
                IsOffline = false,
                OfflineExpireTime = 3600 * 1000 * 12,
                Data = (ITemplate)template,
            };
            
            // A null list is replaced with a new one. A list from the caller is changed in place:
            // APPID is appended, so passing the same list twice leaves APPID in it twice.
            appIdList = appIdList ?? new List<string>();
            appIdList.Add(APPID);

            phoneTypeList = phoneTypeList ?? new List<string>();
            // Both platform names are always appended, even if the caller already listed them. For
            // example, a caller list of ["IOS"] becomes ["IOS", "ANDROID", "IOS"].
            phoneTypeList.Add("ANDROID");
            phoneTypeList.Add("IOS");

            // Null province and tag lists become empty lists, so the message never carries a null
            // filter.
            provinceList = provinceList ?? new List<string>();

            tagList = tagList ?? new List<string>();

            message.AppIdList = appIdList;
            message.PhoneTypeList = phoneTypeList;

            message.ProvinceList = provinceList;

            message.TagList = tagList;

            return push.pushMessageToApp(message);
        }


        /// <summary>
        /// 通知消息模板
        /// </summary>
        /// <param name="title">title 标题</param>
        /// <param name="text">text 描述</param>
        /// <param name="content">content 内容，json字符串</param> 
        /// <returns></returns>
        public IAdapter NotificationTemplate(string title, string text, string content)
        {
            // The template's AppId and AppKey come from this instance at build time. Logo fields
            // are set to empty strings rather than left unset.
            AdapterNotificationTemplate template = new AdapterNotificationTemplate();
            template.AppId = APPID;
            template.AppKey = APPKEY;

            template.Title = title;
            template.Text = text;
            template.Logo = "";
            template.LogoURL = "";
            template.TransmissionType = "1";
            template.TransmissionContent = content;
            template.IsRing = true;
            template.IsVibrate = true;
            template.IsClearable = true;

            return template;
        }
        /// <summary>
        ///  Link弹窗通知模板
        /// </summary>
        /// <param name="url">跳转外部浏览器URL</param>
        /// <param name="title">title 标题</param>
        /// <param name="text">text 描述</param>
        /// <returns></returns>
        public IAdapter LinkTemplate(string url, string title, string text)
        {
            // Carries a URL in place of transmission content. Ring, vibrate and clearable are
            // fixed to true, as in the notification builder.
            AdapterLinkTemplate template = new AdapterLinkTemplate();

            template.AppId = APPID;
            template.AppKey = APPKEY;

            template.Title = title;
            template.Text = text;
            template.Logo = "";
            template.LogoURL = "";
            template.Url = url;
            template.IsRing = true;
            template.IsVibrate = true;
            template.IsClearable = true;

            return template;
        }

        /// <summary>
        /// Pop弹窗下载通知模板
        /// </summary>
        /// <param name="notyTitle"> 通知栏显示标题 </param>      
        /// <param name="notyContent"> 通知栏显示内容 </param>
        /// <param name="notyIcon"> 通知栏显示图标 </param>
        /// <param name="logoURL"> 通知栏显示图标URL </param>
        /// <param name="popTitle"> 弹出框显示标题 </param>
        /// <param name="popContent">弹出框显示标题 </param>
        /// <param name="loadTitle"> 下载标题 </param>
        /// <param name="loadIcon"> 下载背景图片 </param>
        /// <param name="loadUrl"> 下载地址 </param>
        /// <returns></returns>
        public IAdapter NotyPopLoadTemplate(string notyTitle, string notyContent, string notyIcon, string logoURL, string popTitle, string popContent, string loadTitle, string loadIcon, string loadUrl)
        {
            // Combines a notification, a pop-up and a download into one template. The pop-up image
            // is fixed to empty and the two button labels are fixed to download and cancel, so
            // callers control only the text, icons and download URL.
            AdapterNotyPopLoadTemplate template = new AdapterNotyPopLoadTemplate();

            template.AppId = APPID;
            template.AppKey = APPKEY;

            template.NotyTitle = notyTitle;
            template.NotyContent = notyContent;
            template.NotyIcon = notyIcon;
            template.LogoURL = logoURL;
            template.PopTitle = popTitle;
            template.PopContent = popContent;
            template.PopImage = "";
            template.PopButton1 = "下载";
            template.PopButton2 = "取消";
            template.LoadTitle = loadTitle;
            template.LoadIcon = loadIcon;
            template.LoadUrl = loadUrl;
            // Activation, auto-install, bell, vibration and clearable flags are always true. To
            // change any of them, edit this method.
            template.IsActived = true;
            template.IsAutoInstall = true;
            template.IsBelled = true;
            template.IsVibrationed = true;
            template.IsCleared = true;

            return template;
        }

        /// <summary>
        /// 透传消息(透传消息直接启动App)模板
        /// </summary>
        /// <param name="transmissionContent">App收到透传消息中内容</param>
        /// <returns></returns>
        public IAdapter TransmissionTemplate(string transmissionContent, string title, string text)
        {
            // Returns an AdapterNotificationTemplate, the same type the notification builder uses,
            // and adds the transmission content plus an APN payload for iOS delivery.
            AdapterNotificationTemplate template = new AdapterNotificationTemplate();
            template.AppId = APPID;
            template.AppKey = APPKEY;

            template.TransmissionType = "1";
            template.TransmissionContent = transmissionContent;

            template.Text = text;
            template.Title = title;

            // APN 高级推送
            APNPayload payload = new APNPayload();
            // Every alert field is filled with a fixed literal. Only transmissionContent, title
            // and text come from the caller.
            DictionaryAlertMsg alertMsg = new DictionaryAlertMsg();
            alertMsg.Body = "Body";
            alertMsg.ActionLocKey = "ActionLocKey";
            alertMsg.LocKey = "LocKey";
            alertMsg.addLocArg("LocArg");
            alertMsg.LaunchImage = "LaunchImage";
            // IOS8.2 支持
            alertMsg.Title = "Title";
            alertMsg.TitleLocKey = "TitleLocKey";
            alertMsg.addTitleLocArg("TitleLocArg");

            payload.AlertMsg = alertMsg;
            // Badge, content-available flag, sound file and the custom "payload" entry are also
            // constants, so every message built here carries the same APN values.
            payload.Badge = 10;
            payload.ContentAvailable = 1;
            payload.Sound = "test1.wav";
            payload.addCustomMsg("payload", "payload");
            template.setAPNInfo(payload);
            return template;

        }

        /// <summary>
        /// 推送消息给单个用户
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private string PushMessageToSingle(IAdapter template, string clientId, string alias)
        {
            // Unlike the app-wide and list pushes, this message sets IsOffline to true, so it is
            // meant to be kept for up to the same 12 hours if the device is offline.
            IGtPush push = new IGtPush(HOST, APPKEY, MASTERSECRET);

            // 定义"SingleMessage"
            SingleMessage message = new SingleMessage()
            {
                IsOffline = true,
                // 离线有效时间（单位为毫秒，可选）
                OfflineExpireTime = 3600 * 1000 * 12,
                Data = (ITemplate)template,
            };

            Target target = new Target();
            target.appId = APPID;
            // A non-null clientId wins and the alias is ignored. When both are null, the target
            // carries only the appId.
            if (clientId != null)
                target.clientId = clientId;
            else
                target.alias = alias;

            string result = "";
            // On RequestException the send is retried once, passing the failed request's
            // RequestId. If the retry also throws, the exception reaches the caller.
            try
            {
                result = push.pushMessageToSingle(message, target);
            }
            catch (RequestException e)
            {
                result = push.pushMessageToSingle(message, target, e.RequestId);
            }

            return result;
        }
        /// <summary>
        /// 推送消息给单个用户cid
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string PushMessageToSingleByClientID(IAdapter template, string clientId)
        {
            // Passes null for the alias so that PushMessageToSingle targets the client id.
            return PushMessageToSingle(template, clientId, null);

        }

        /// <summary>
        /// 推送消息给单个用户别名
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string PushMessageToSingleByAlias(IAdapter template, string alias)
        {

            // Passes null for the client id so that PushMessageToSingle falls through to the alias
            // branch.
            return PushMessageToSingle(template, null, alias);

        }

        /// <summary>
        /// 推送消息给用户组
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private string PushMessageToList(IAdapter template, List<string> clientIds, List<string> aliass)
        {
            // List pushes use the same 12-hour value as the other methods, but IsOffline is false.
            IGtPush push = new IGtPush(HOST, APPKEY, MASTERSECRET);
            // 定义"ListMessage"信息体
            ListMessage message = new ListMessage()
            {
                IsOffline = false,
                OfflineExpireTime = 3600 * 1000 * 12,
                Data = (ITemplate)template
            };


            List<Target> targetList = new List<Target>();

            // A non-null clientIds list is used and aliass is ignored. If clientIds is null,
            // aliass must be non-null or ForEach throws NullReferenceException. An empty list
            // yields an empty target list.
            if (clientIds != null)
                clientIds.ForEach(o =>
                {
                    Target target = new Target();
                    target.appId = APPID;
                    target.clientId = o;
                    targetList.Add(target);
                });
            else
                aliass.ForEach(o =>
                {
                    Target target = new Target();
                    target.appId = APPID;
                    target.alias = o;
                    targetList.Add(target);
                });

            // The content is uploaded first to obtain a task id. pushMessageToList then sends only
            // that id with the targets, so this call must come before the send.
            string taskId = push.getContentId(message);

            return push.pushMessageToList(taskId, targetList);
        }
        /// <summary>
        /// 推送消息给用户组cid
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string PushMessageToListByClientList(IAdapter template, List<string> clientIds)
        {
            // Passes null for aliases so that PushMessageToList builds client-id targets. A null
            // clientIds here makes the alias branch dereference null.
            return PushMessageToList(template, clientIds, null);


        }

        /// <summary>
        /// 推送消息给用户组别名
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public string PushMessageToListByAliasList(IAdapter template, List<string> aliass)
        {
            // Passes null for client ids so that PushMessageToList builds alias targets from
            // aliass, which must not be null.
            return PushMessageToList(template, null, aliass);

        }
    }
}
