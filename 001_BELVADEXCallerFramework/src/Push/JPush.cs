/*
 * Sends notifications through a JPush client whose app key and master secret are read from
 * appSettings in the constructor, chosen by user type and, for client users, by device type.
 * PushAll broadcasts to every audience, while the two PushSingle overloads target registration
 * ids; all three build their payload with GetPushMessageRequestV3Template. Each send returns the
 * response msg_id as a string, or an empty string when input is missing or any exception occurs.
 * The payload carries matching iOS and Android notifications with the caller's title, text and
 * extras, where the key "*Sound*" is treated specially.
 */
using BELVADEX.Caller.Framework.BasicEnum;
using cn.jpush.api.push;
using cn.jpush.api.push.mode;
using cn.jpush.api.push.notification;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace BELVADEX.Caller.Framework.Push
{
    public class JPush
    {
        /// <summary>
        /// Get-only properties assigned only in the constructor; they are used there to build
        /// _client.
        /// </summary>
        private string _appKey { get; }
        private string _MasterSecret { get; }

        /// <summary>
        /// Sent as apns_production in every payload; true unless the constructor was told it runs
        /// in a test environment.
        /// </summary>
        private bool _isProductionEnvironment;

        /// <summary>
        /// One client per instance, built from the chosen key pair and reused by every send.
        /// </summary>
        private cn.jpush.api.JPushClient _client;

        public JPush(UserTypeEnum enumUserType, DeviceTypeEnum deviceType, bool isTestEnvironment = false)
        {
            //true-推送生产环境 false-推送开发环境
            _isProductionEnvironment = !isTestEnvironment;
            // Client users map Apple1 to Apple10 to keys with the same numeric suffix, for example
            // Apple3 reads JPushClientAPPKEY3 and JPushClientMASTERSECRET3.
            if (enumUserType == UserTypeEnum.Client)
            {
                if (deviceType == DeviceTypeEnum.Apple1)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY1"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET1"];
                }
                else if (deviceType == DeviceTypeEnum.Apple2)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY2"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET2"];
                }
                else if (deviceType == DeviceTypeEnum.Apple3)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY3"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET3"];
                }
                else if (deviceType == DeviceTypeEnum.Apple4)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY4"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET4"];
                }
                else if (deviceType == DeviceTypeEnum.Apple5)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY5"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET5"];
                }
                else if (deviceType == DeviceTypeEnum.Apple6)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY6"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET6"];
                }
                else if (deviceType == DeviceTypeEnum.Apple7)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY7"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET7"];
                }
                else if (deviceType == DeviceTypeEnum.Apple8)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY8"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET8"];
                }
                else if (deviceType == DeviceTypeEnum.Apple9)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY9"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET9"];
                }
                else if (deviceType == DeviceTypeEnum.Apple10)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY10"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET10"];
                }
                else if(deviceType == DeviceTypeEnum.KDSM_H5)
                {
                    // The two H5 device types use the suffixes 211 and 212 instead of their
                    // position.
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY211"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET211"];
                }
                else if (deviceType == DeviceTypeEnum.CCJZ_H5)
                {
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY212"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET212"];
                }
                else
                {
                    // Any other client device type falls back to the unsuffixed client keys.
                    _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushClientAPPKEY"];
                    _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushClientMASTERSECRET"];
                }
            }
            else if (enumUserType == UserTypeEnum.Worker)
            {
                _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushWorkerAPPKEY"];
                _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushWorkerMASTERSECRET"];
            }
            else
            {
                // Every user type other than Client and Worker uses the merchant keys.
                _appKey = System.Configuration.ConfigurationManager.AppSettings["JPushMerchantAPPKEY"];
                _MasterSecret = System.Configuration.ConfigurationManager.AppSettings["JPushMerchantMASTERSECRET"];
            }

            // A missing appSettings entry yields null, and the client is still constructed with
            // it; nothing in this class checks the values.
            _client = new cn.jpush.api.JPushClient(_appKey, _MasterSecret);
        }

        /// <summary>
        /// 极光推送
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public string PushAll(string strTitle, string strText, Dictionary<string, object> dic)
        {
            // Empty means either nothing was sent or an exception was swallowed, and callers
            // cannot tell which.
            string MsgID = string.Empty;
            try
            {
                // Broadcast mode lets the template accept a null device list and target every
                // audience.
                var pdr = GetPushMessageRequestV3Template(null, strTitle, strText, dic, true);
                if (pdr == null)
                    return MsgID;

                //response
                var response = _client.SendPush(pdr);
                // Reading and converting msg_id sits inside the try, so a failure here also ends
                // as the empty string.
                MsgID = response.msg_id.ToString();
            }
            catch (Exception)
            {
            }
            return MsgID;
        }

        /// <summary>
        /// 极光推送(给特定用户推送到消息) caller支付后使用
        /// </summary>
        /// <param name="clientDeviceId">设备ID</param>
        /// <param name="strText">推送的消息内容</param>
        /// <returns>消息ID</returns>
        public string PushSingle(string clientDeviceId, string strTitle, string strText, Dictionary<string, object> dic)
        {
            string MsgID = string.Empty;
            try
            {
                // A null or empty id returns the empty string without building a request.
                if (string.IsNullOrEmpty(clientDeviceId))
                    return MsgID;
                // Wraps the id in a one-element list so the single-device path reuses the list
                // template.
                var pushDevices = new List<string>() { clientDeviceId };
                //request
                var pdr = GetPushMessageRequestV3Template(pushDevices, strTitle, strText, dic);
                if (pdr == null)
                    return MsgID;

                //response
                var response = _client.SendPush(pdr);

                MsgID = response.msg_id.ToString();
            }
            catch (Exception)
            {
            }
            return MsgID;
        }
        /// <summary>
        /// 极光推送(推送给多个上设备信息)
        /// </summary>
        /// <param name="pushDevices">推送设备列表集合</param>
        /// <param name="strText">推送的消息内容</param>
        /// <returns></returns>
        public string PushSingle(List<string> pushDevices, string strTitle, string strText, Dictionary<string, object> dic)
        {
            string MsgID = string.Empty;
            try
            {
                //request
                if (pushDevices == null)
                    return MsgID;
                // A null list is rejected above; an empty list passes on and the template returns
                // null for it, which also yields the empty string.
                var pdr = GetPushMessageRequestV3Template(pushDevices, strTitle, strText, dic);
                if (pdr == null)
                    return MsgID;

                //response
                var response = _client.SendPush(pdr);

                MsgID = response.msg_id.ToString();
            }
            catch (Exception)
            {
            }
            return MsgID;
        }

        /// <summary>
        /// 极光推送模板私有方法
        /// </summary>
        /// <param name="pushDeviceIds"></param>
        /// <returns></returns>
        private PushPayload GetPushMessageRequestV3Template(List<string> pushDeviceIds, string strTitle, string strText, Dictionary<string, object> dic, bool IsBroadcast = false)
        {
            // Non-broadcast requests need at least one device id; returning null makes every
            // caller return the empty string without contacting the service.
            if (!IsBroadcast && (pushDeviceIds == null || !pushDeviceIds.Any()))
                return null;

            var clientPayLoad = new PushPayload();

            //通知对象
            var notification = new Notification();

            //设备类型
            clientPayLoad.platform = Platform.all();

            // Duplicate ids are collapsed before the audience is built, for example ["a", "b",
            // "a"] becomes the set {"a", "b"}.
            HashSet<string> deviceIds = new HashSet<string>();

            if (pushDeviceIds != null)
            {
                foreach (var item in pushDeviceIds)
                {
                    if (!deviceIds.Contains(item))
                    {
                        deviceIds.Add(item);
                    }
                }
            }

            // Only the environment flag is set on options; other option values are left as
            // PushPayload creates them.
            clientPayLoad.options.apns_production = _isProductionEnvironment;

            //iphone / iPad设备应用
            notification.IosNotification = new cn.jpush.api.push.notification.IosNotification();
            // With a title, the iOS alert is an anonymous object holding title and body; without
            // one it is the plain text, for example a null title and text "Hi" sends the string
            // "Hi".
            if (!string.IsNullOrEmpty(strTitle))
            {
                var alert = new
                {
                    title = strTitle,
                    body = strText
                };
                notification.IosNotification.setAlert(alert);
            }
            else
            {
                notification.IosNotification.setAlert(strText);
            }
            // Default sound, replaced below when dic holds the key "*Sound*".
            notification.IosNotification.setSound("default");

            //默认值
            notification.IosNotification.AddExtra("_", "_");
            // Every iOS notification carries the extra "_" with value "_" before the caller's
            // entries are copied in dictionary order.
            if (dic != null)
            {
                foreach (var item in dic)
                {
                    // "*Sound*" is not copied as an iOS extra but sets the sound from its value's
                    // ToString; a null value throws there, and the public send method swallows it
                    // and returns the empty string.
                    if ("*Sound*".Equals(item.Key))
                    {
                        notification.IosNotification.setSound(item.Value.ToString());
                    }
                    else
                    {
                        notification.IosNotification.extras.Add(item.Key, item.Value);
                    }
                }
            }


            //Android通知
            notification.AndroidNotification = new cn.jpush.api.push.notification.AndroidNotification();

            //通知正文
            notification.AndroidNotification.setAlert(strText);
            // Android always gets strText as its alert; the title is set only when non-empty.
            if (!string.IsNullOrEmpty(strTitle))
            {
                notification.AndroidNotification.setTitle(strTitle);
            }
            //开发者JSON格式额外数据
            notification.AndroidNotification.AddExtra("_", "_");
            // Same copy as for iOS, except "*Sound*" is stored as an ordinary extra under the key
            // "Sound" instead of changing a sound setting.
            if (dic != null)
            {
                foreach (var item in dic)
                {
                    if ("*Sound*".Equals(item.Key))
                    {
                        notification.AndroidNotification.extras.Add("Sound", item.Value);
                    }
                    else
                    {
                        notification.AndroidNotification.extras.Add(item.Key, item.Value);
                    }
                }
            }

            // Broadcast ignores any device ids and sends to all; otherwise the deduplicated set
            // becomes the registration-id audience.
            if (IsBroadcast)
            {
                clientPayLoad.audience = Audience.all();
            }
            else
            {
                clientPayLoad.audience = Audience.s_registrationId(deviceIds);
            }

            // An empty custom message is attached alongside the notification.
            clientPayLoad.message = Message.content("");
            clientPayLoad.notification = notification;
            return clientPayLoad;
        }
    }

}
