/*
 * Builds a push payload from a flat string dictionary and sends it to mobile devices through
 * either the Getui SDK (IGtPush) or the JPush class. App credentials are chosen at construction
 * from the Client or Worker app settings. Each public send method first runs the same key-mapping
 * step: OrderId, PendingOrders and P_ keys are reshaped and other keys pass through. It then
 * routes by user type (PushAll) or by device ID length, where IDs longer than 20 characters go to
 * Getui and shorter ones to JPush. The private template builders wrap text and the serialized
 * payload into Getui templates, and the helper methods create or extend the dictionaries callers
 * pass in.
 */
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Json;
using System.Collections.Generic;
using System.Configuration;
using com.igetui.api.openservice;
using com.igetui.api.openservice.igetui;
using com.igetui.api.openservice.igetui.template;
using com.igetui.api.openservice.payload;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Linq;

namespace BELVADEX.Caller.Framework.Push
{
    /// <summary>
    /// 个推与极光推送
    /// </summary>
    public class Push
    {
        /// <summary>
        /// Set once in the constructor from app settings with a Client or Worker prefix; a missing
        /// setting leaves the value null, and each Getui template and Target built below copies
        /// these values.
        /// </summary>
        public string APPID { get; }
        public string APPKEY { get; }
        /// <summary>
        /// Used together with APPKEY to create every IGtPush client in this class.
        /// </summary>
        public string MASTERSECRET { get; }
        /// <summary>
        /// Read from the ClientPUSHPIC or WorkerPUSHPIC setting and used as the notification logo.
        /// </summary>
        public string LOGONAME { get; }
        private string HOST2 = "http://sdk.open.api.igexin.com/apiex.htm";//第三方推送
        /// <summary>
        /// Endpoint passed to every IGtPush created in this class.
        /// </summary>
        private string HOST = "https://api.getui.com/apiex.htm";

        /// <summary>
        /// Decides which credential set was loaded, whether PushAll runs the Apple and H5 device
        /// loops, and is handed to every JPush.
        /// </summary>
        private UserTypeEnum _userType;


        /// <summary>
        /// True only when JPushTest is non-empty and parses as a boolean true; a non-empty value
        /// such as "yes" makes bool.Parse throw FormatException while the Push is being
        /// constructed. The result is passed to every JPush.
        /// </summary>
        private bool _isTestEnvironment = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["JPushTest"]) && bool.Parse(ConfigurationManager.AppSettings["JPushTest"]);
        
        public Push(UserTypeEnum enumUserType)
        {
            this._userType = enumUserType;
            // Any value other than Client takes the Worker settings.
            if (enumUserType == UserTypeEnum.Client)
            {
                APPID = ConfigurationManager.AppSettings["ClientAPPID"];
                APPKEY = ConfigurationManager.AppSettings["ClientAPPKEY"];
                MASTERSECRET = ConfigurationManager.AppSettings["ClientMASTERSECRET"];
                LOGONAME = ConfigurationManager.AppSettings["ClientPUSHPIC"];
            }
            else
            {
                APPID = ConfigurationManager.AppSettings["WorkerAPPID"];
                APPKEY = ConfigurationManager.AppSettings["WorkerAPPKEY"];
                MASTERSECRET = ConfigurationManager.AppSettings["WorkerMASTERSECRET"];
                LOGONAME = ConfigurationManager.AppSettings["WorkerPUSHPIC"];
            }

        }


        /// <summary>
        /// Broadcasts through JPush only, one JPush instance per targeted device type, and returns
        /// the concatenation of every JPush result string.
        /// </summary>
        public virtual string PushAll(string strTitle, string strText, Dictionary<string, string> dic)
        {
            var strRet = "";
            var payLoad = new Dictionary<string, object>();
            //提取参数
            Dictionary<string, string> dicP = new Dictionary<string, string>();
            // Example: {OrderId:"A1", PendingOrders:"3", P_OrderId:"A1", P_ServiceName:"Wash",
            // Foo:"x"} yields Order=PushTypeClass<string>("A1"),
            // PendingOrders=PushTypeClass<int>(3), Order2Pay={OrderId:"A1", ServiceName:"Wash"},
            // Foo="x". Other P_ keys such as P_Note are dropped, and a null dic throws
            // NullReferenceException here.
            foreach (var item in dic)
            {
                // A caller key literally named "Order", "Order2Pay" or "H5_Json" collides with a
                // key added by this method, and the second Add throws ArgumentException.
                if (item.Key == "OrderId")
                {
                    payLoad.Add("Order", new PushTypeClass<string>(item.Value));
                }
                else if (item.Key == "PendingOrders")
                {
                    // int.Parse throws FormatException for a non-numeric value such as "" or
                    // "3.5".
                    payLoad.Add("PendingOrders", new PushTypeClass<int>(int.Parse(item.Value)));
                }
                else if (item.Key.StartsWith("P_"))
                {
                    if (item.Key == "P_OrderId")
                    {
                        dicP.Add("OrderId", item.Value);
                    }
                    else if (item.Key == "P_ServiceName")
                    {
                        dicP.Add("ServiceName", item.Value);
                    }
                }
                else
                {
                    payLoad.Add(item.Key, item.Value);
                }
            }
            // Order2Pay is added only when at least one of P_OrderId or P_ServiceName was present.
            if (dicP != null && dicP.Count > 0)
            {
                payLoad.Add("Order2Pay", dicP);
            }
            // Serialized before it is added, so H5_Json holds every other payload entry, including
            // Order2Pay, but not itself.
            payLoad.Add("H5_Json",JsonUtility.Instance.ToJsonString(payLoad));

            if (this._userType == UserTypeEnum.Client)
            {
                // Walks the enum by numeric value, so every member whose value lies between Apple1
                // and Apple10 inclusive is targeted except Apple3; renumbering or reordering
                // DeviceTypeEnum changes which targets receive the broadcast.
                for (int i = (int)DeviceTypeEnum.Apple1; i <= (int)DeviceTypeEnum.Apple10; i++)
                {
                    if (i == (int)DeviceTypeEnum.Apple3)
                    {
                        continue;
                    }
                    else
                    {
                        JPush jpush = new JPush(this._userType, ((DeviceTypeEnum)i), this._isTestEnvironment);
                        strRet += jpush.PushAll(strTitle, strText, payLoad);

                    }
                }

                // Same numeric walk, covering every enum value from KDSM_H5 through CCJZ_H5.
                for (int i = (int)DeviceTypeEnum.KDSM_H5; i <= (int)DeviceTypeEnum.CCJZ_H5; i++)
                {
                    JPush jpush = new JPush(this._userType, ((DeviceTypeEnum)i), this._isTestEnvironment);
                    strRet += jpush.PushAll(strTitle, strText, payLoad);
                }

            }

            // Runs for both user types; for Worker this is the only send PushAll makes.
            JPush jpushAll = new JPush(this._userType, DeviceTypeEnum.Other, this._isTestEnvironment);
            strRet += jpushAll.PushAll(strTitle, strText, payLoad);

            return strRet;
           
            
        }

        /// <summary>
        /// Sends to one device per call. It returns "" for a null or empty ID before touching dic,
        /// and unlike the other send methods it adds no H5_Json entry.
        /// </summary>
        [Obsolete("一条一条的请求第三方服务器，太慢，建议用另一个PushSingle方法")]
        public string PushSingle(DeviceTypeEnum pushType, string clientDeviceId, string strTitle, string strText, Dictionary<string, string> dic)
        {
            var strRet = "";
            if (string.IsNullOrEmpty(clientDeviceId))
            {
                return strRet;
            }

            var payLoad = new Dictionary<string, object>();
            //提取参数
            Dictionary<string, string> dicP = new Dictionary<string, string>();
            foreach (var item in dic)
            {
                if (item.Key == "OrderId")
                {
                    payLoad.Add("Order", new PushTypeClass<string>(item.Value));
                }
                else if (item.Key == "PendingOrders")
                {
                    payLoad.Add("PendingOrders", new PushTypeClass<int>(int.Parse(item.Value)));
                }
                else if (item.Key.StartsWith("P_"))
                {
                    if (item.Key == "P_OrderId")
                    {
                        dicP.Add("OrderId", item.Value);
                    }
                    else if (item.Key == "P_ServiceName")
                    {
                        dicP.Add("ServiceName", item.Value);
                    }
                }
                else
                {
                    payLoad.Add(item.Key, item.Value);
                }
            }
            if (dicP != null && dicP.Count > 0)
            {
                payLoad.Add("Order2Pay", dicP);
            }


            //根据deviceId长度判断走个推还是极光推送，长度大于20走个推
            if (clientDeviceId.Length > 20)
            {
                // Routing by length: a 32-character client ID comes here, while an ID of 20
                // characters or fewer goes to JPush below.
                IGtPush push = new IGtPush(HOST, APPKEY, MASTERSECRET);
                var message = new SingleMessage();
                message.IsOffline = true;
                // 1000 * 3600 * 12 = 43,200,000 ms, so an offline device has 12 hours to receive
                // the message.
                message.OfflineExpireTime = 1000 * 3600 * 12;
                var appIdList = new List<string>();
                appIdList.Add(APPID);
                var phoneTypeList = new List<string>();
                var provinceList = new List<string>();
                var tagList = new List<string>();
                //发送
                var target = new Target();
                target.appId = APPID;
                target.clientId = clientDeviceId;

                // Only IOS and ANDROID send anything; any other pushType on this branch leaves
                // strRet as "". IOS gets a transmission template with an APNs alert, and ANDROID
                // gets a notification template.
                switch (pushType)
                {
                    case DeviceTypeEnum.IOS:
                        phoneTypeList.Add("IOS");
                        message.Data = TransmissionTemplateDemo(strText, JsonConvert.SerializeObject(payLoad));
                        strRet += push.pushMessageToSingle(message, target);
                        break;
                    case DeviceTypeEnum.ANDROID:
                        phoneTypeList.Add("ANDROID");
                        message.Data = NotTemplate(strTitle, strText, JsonConvert.SerializeObject(payLoad), DateTime.Now);
                        strRet += push.pushMessageToSingle(message, target);
                        break;
                }

            }
            else
            {
                // A fresh JPush is created per call, bound to the given pushType and the test
                // flag.
                JPush push = new JPush(this._userType, pushType, this._isTestEnvironment);
                strRet += push.PushSingle(clientDeviceId, strTitle, strText, payLoad);

            }
            return strRet;

        }


        /// <summary>
        /// Batched form of PushSingle. Devices are split by ID length, Getui devices go out in one
        /// batch submit, and JPush devices are grouped by type and sent in pages. It returns ""
        /// without building a payload when the list is null or empty.
        /// </summary>
        public string PushSingle(List<PushDevice> pushDevices, string strTitle, string strText, Dictionary<string, string> dic)
        {
            var strRet = "";
            if (pushDevices == null || !pushDevices.Any())
            {
                return strRet;
            }

            var payLoad = new Dictionary<string, object>();
            //提取参数
            Dictionary<string, string> dicP = new Dictionary<string, string>();
            foreach (var item in dic)
            {
                if (item.Key == "OrderId")
                {
                    payLoad.Add("Order", new PushTypeClass<string>(item.Value));
                }
                else if (item.Key == "PendingOrders")
                {
                    payLoad.Add("PendingOrders", new PushTypeClass<int>(int.Parse(item.Value)));
                }
                else if (item.Key.StartsWith("P_"))
                {
                    if (item.Key == "P_OrderId")
                    {
                        dicP.Add("OrderId", item.Value);
                    }
                    else if (item.Key == "P_ServiceName")
                    {
                        dicP.Add("ServiceName", item.Value);
                    }
                }
                else
                {
                    payLoad.Add(item.Key, item.Value);
                }
            }
            if (dicP != null && dicP.Count > 0)
            {
                payLoad.Add("Order2Pay", dicP);
            }

            // As in PushAll, H5_Json captures every other entry, so it must be added after
            // Order2Pay.
            payLoad.Add("H5_Json", JsonUtility.Instance.ToJsonString(payLoad));

            var pushDevices_Push = new List<PushDevice>();//走个推推送
            var pushDevices_JPush = new List<PushDevice>();//走极光推送

            foreach (var pushDev in pushDevices)
            {
                // Devices with an empty ID or no PushType are skipped.
                if (string.IsNullOrEmpty(pushDev.PushDeviceId)
                    || !pushDev.PushType.HasValue)
                {
                    continue;
                }

                if (pushDev.PushDeviceId.Length > 20)
                {
                    // Duplicate ID-and-type pairs are kept once, while the same ID with two
                    // different types is sent twice.
                    if (!pushDevices_Push.Exists(x => x.PushDeviceId == pushDev.PushDeviceId && x.PushType == pushDev.PushType))
                    {
                        pushDevices_Push.Add(pushDev);
                    }
                }
                else
                {
                    if (!pushDevices_JPush.Exists(x => x.PushDeviceId == pushDev.PushDeviceId && x.PushType == pushDev.PushType))
                    {
                        pushDevices_JPush.Add(pushDev);
                    }
                }

            }
            if (pushDevices_Push.Count > 0)
            {
                IGtPush push = new IGtPush(HOST, APPKEY, MASTERSECRET);
                // The batch queues one entry per Getui device, and submit sends them together.
                IBatch batch = new BatchImpl(APPKEY, push);

                var message = new SingleMessage();
                message.IsOffline = true;
                message.OfflineExpireTime = 1000 * 3600 * 12;

                foreach (var pushdev in pushDevices_Push)
                {
                    var target = new Target { appId = APPID, clientId = pushdev.PushDeviceId };
                    // IOS devices get the transmission template with an APNs alert; every other
                    // type gets the Android-style notification template.
                    if (pushdev.PushType == DeviceTypeEnum.IOS)
                    {

                        message.Data = TransmissionTemplateDemo(strText, JsonConvert.SerializeObject(payLoad));
                    }
                    else
                    {
                        message.Data = NotTemplate(strTitle, strText, JsonConvert.SerializeObject(payLoad), DateTime.Now);
                    }
                    batch.add(message, target);
                }

                // If submit throws, retry is called once, and an exception from retry propagates
                // to the caller. Nothing from this batch is added to strRet, so the returned
                // string only reflects JPush sends.
                try
                {
                    batch.submit();
                }
                catch (Exception)
                {
                    batch.retry();
                }
            }

            if (pushDevices_JPush.Count > 0)
            {
                //调用分组方法
                var groupDevices = pushDevices_JPush.GroupBy(x => x.PushType.Value);
                // One JPush per device type; PushType.Value cannot be null here because typeless
                // devices were filtered out above.
                foreach (var groupdev in groupDevices)
                {
                    //取出数据
                    var devices = groupdev.ToList();
                    //极光推送
                    JPush push = new JPush(this._userType, groupdev.Key, this._isTestEnvironment);
                    // Ceiling division into pages of 1000: 2500 devices gives 2 + 1 = 3 pages, and
                    // 2000 gives exactly 2. A group is never empty, so there is at least one page.
                    var pageCount = devices.Count % 1000 == 0 ? devices.Count / 1000 : devices.Count / 1000 + 1;
                    for (var i = 1; i <= pageCount; i++)
                    {
                        // Page i skips (i - 1) * 1000 devices, so page 3 of 2500 covers items 2000
                        // to 2499, 500 in total.
                        var pageDevices = devices.Skip((i - 1) * 1000).Take(1000).ToList();
                        var clientDevices = pageDevices.Select(x => x.PushDeviceId).ToList();
                        //发送
                        strRet += push.PushSingle(clientDevices, strTitle, strText, payLoad);
                    }

                }
            }
            return strRet;

        }


        /// <summary>
        /// 透传，通过用户自行解析方式来展现
        /// </summary>
        private TransmissionTemplate TransmissionTemplateDemo(string alertMeg, string transmissionContent)
        {
            // For iOS targets: the JSON payload travels as transmission content, and the APNs part
            // shows alertMeg with badge 1 and ContentAvailable 1, which lets the app receive the
            // data while an alert is also displayed.
            TransmissionTemplate template = new TransmissionTemplate();
            template.AppId = APPID;
            template.AppKey = APPKEY;
            //透传消息类型
            template.TransmissionType = "1";
            template.TransmissionContent = transmissionContent;
            //iOS推送信息
            APNPayload apnpayload = new APNPayload();
            apnpayload.AlertMsg = new SimpleAlertMsg(alertMeg);
            apnpayload.Badge = 1;
            apnpayload.ContentAvailable = 1;
            apnpayload.Category = "";
            apnpayload.Sound = "";
            apnpayload.addCustomMsg("", "");
            template.setAPNInfo(apnpayload);

            return template;
        }



        /// <summary>
        /// 透传模板动作方法
        /// </summary> 
        private TransmissionTemplate TransmissionTemplateDemo(string content, string strPayload, DateTime sendTime)
        {
            // Uses content both as the transmission content and as the iOS push-info message,
            // carries strPayload as the push-info payload, and limits delivery to a 10-minute
            // window.
            TransmissionTemplate template = new TransmissionTemplate();
            template.AppId = APPID;
            template.AppKey = APPKEY;
            //透传消息类型 1：应用在收到消息后立即弹出通知栏消息，并且点击消息后启动应用；2：应用在收到消息后立即启动应用，无通知栏消息。5：替换掉透传消息类型。
            template.TransmissionType = "1";
            //透传内容
            template.TransmissionContent = content;

            //以下信息，为指定接收通知栏消息体内容，可以理解为等同于上面的透传信息，只有点击动作不同
            //第三方通知栏iOS展示消息体
            //pushInfo(actionId，badge，message, sound, payload, locKey, locArgs, launchImage);
            //actionId：指定长连时下发通知栏透传消息标识
            //sound，launchImage是客户端配置好声音和启动图片，传服务器上的文件名即可
            template.setPushInfo("", 1, content, "", strPayload, "", "", "");
            //消息有效期，需要精确到秒
            string startTime = sendTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The window runs from sendTime to ten minutes later at second precision, e.g. a send
            // at 14:55:30 gives 14:55:30 to 15:05:30.
            string endTime = sendTime.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
            template.setDuration(startTime, endTime);
            return template;
        }
        //通知消息透传模板
        private NotificationTemplate NotTemplate(string strTitle, string strText, string strContent, DateTime sendTime, bool PushIos = false)
        {
            // Builds the Android notification: title and text shown in the notification bar, the
            // JSON payload as transmission content, and delivery limited to ten minutes after
            // sendTime.
            NotificationTemplate template = new NotificationTemplate();
            //设置APPID与APPKEY  
            template.AppId = APPID;
            template.AppKey = APPKEY;

            template.Title = strTitle;
            template.Text = strText;
            // A null or whitespace LOGONAME becomes an empty string rather than being passed
            // through.
            template.Logo = string.IsNullOrWhiteSpace(LOGONAME) ? string.Empty : LOGONAME;

            //消息透传模式
            template.TransmissionType = "2";
            template.TransmissionContent = strContent;

            //消息离线时间设置
            string startTime = sendTime.ToString("yyyy-MM-dd HH:mm:ss");
            string endTime = sendTime.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss");
            template.setDuration(startTime, endTime);

            // PushIos defaults to false; when true, push info is added so iOS receives strText as
            // an alert with badge 1.
            if (PushIos)
            {
                template.setPushInfo("", 1, strText, "", "", "", "", "");
            }
            return template;
        }
        #region 辅助函数

        /// <summary>
        /// 带+停留app某个我界面
        /// </summary>
        public Dictionary<string, string> GetLinkToAppDic(int appViewId)
        {
            // Returns a new dictionary meant to be passed as dic to a send method; Type and
            // AppViewId match none of the special keys, so they pass into the payload unchanged.
            var dicP = new Dictionary<string, string>();
            dicP.Add("Type", "1");
            dicP.Add("AppViewId", appViewId.ToString());
            return dicP;
        }

        /// <summary>
        /// 带+停留webview界面
        /// </summary>
        public Dictionary<string, string> GetLinkToWebview(string title,string url)
        {
            // Type "2" marks a webview link, and IsShare "0" means no share fields are present.
            var dicP = new Dictionary<string, string>();
            dicP.Add("Type", "2");
            dicP.Add("Title", title);
            dicP.Add("Url", url);
            dicP.Add("IsShare","0");
            return dicP;
        }

        /// <summary>
        /// Same webview link plus the four share fields, with IsShare "1". Null arguments are
        /// stored as null values, which Dictionary allows.
        /// </summary>
        public Dictionary<string, string> GetLinkToWebview(string title, string url, string shareUrl,string shareTitle,string shareContent,string sharePic)
        {
            var dicP = new Dictionary<string, string>();
            dicP.Add("Type", "2");
            dicP.Add("Title", title);
            dicP.Add("Url", url);

            dicP.Add("ShareUrl", shareUrl);
            dicP.Add("ShareTitle", shareTitle);
            dicP.Add("ShareContent", shareContent);
            dicP.Add("SharePic", sharePic);

            dicP.Add("IsShare", "1");
            return dicP;
        }
        public Dictionary<string, string> GetVoicePath(Dictionary<string, string> dic, string pathUrl)
        {
            // Adds to the caller's dictionary in place and returns the same instance. A null dic
            // returns null, and an existing "Voice" key makes Add throw ArgumentException.
            if (dic == null) return null;
            dic.Add("Voice", pathUrl);
            return dic;
        }

        public Dictionary<string, string> GetSoundPath(Dictionary<string, string> dic, string fileName)
        {
            if (dic == null) return null;
            // "*Sound*" matches none of the special keys, so it passes straight into the payload;
            // a repeated call on the same dictionary throws ArgumentException.
            dic.Add("*Sound*", fileName);
            return dic;
        }
        #endregion

        /// <summary>
        /// Builds a notification that rings, vibrates and can be cleared, with fixed placeholder
        /// transmission content and an APNs alert showing text with badge 11.
        /// </summary>
        private NotificationTemplate NotificationTemplateDemo(string title,string text,string transmissionContent)
        {
            NotificationTemplate template = new NotificationTemplate();
            //设置APPID与APPKEY  
            template.AppId = APPID;
            template.AppKey = APPKEY;
            //设置通知栏标题与内容
            //设置通知栏标题与内容
            //len<40
            template.Title = title;
            //len<600
            template.Text = text;
            //配置通知栏图标
            template.Logo = LOGONAME;
            //配置通知栏网络图标
            template.LogoURL = "";
            //设置通知是否响铃，震动，或者可清除
            //len<40
            template.TransmissionType = "1";
            //len<1400 (传输是以utf-8进行encode的)
            template.TransmissionContent = "请填写透传内容";
            template.IsRing = true;
            template.IsVibrate = true;
            template.IsClearable = true;
        
            APNPayload apnpayload = new APNPayload();
            apnpayload.AlertMsg = new SimpleAlertMsg(text);
            apnpayload.Badge = 11;
            apnpayload.ContentAvailable = 1;
            apnpayload.Category = "";
            apnpayload.Sound = "";
            //透传参数，这部分参数是自定义的，开发者可以根据需要传入相应的参数。
            apnpayload.addCustomMsg("", "");
            template.setAPNInfo(apnpayload);
            return template;
        }





    }



}
