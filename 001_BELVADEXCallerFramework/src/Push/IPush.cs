using com.igetui.api.openservice;
using com.igetui.api.openservice.igetui;
using System.Collections.Generic;

namespace BELVADEX.Caller.Framework.Push
{
    /// <summary>
    /// Lets GeTuiPush hand out SDK templates without exposing SDK types. Every IAdapter passed to
    /// the push methods must also be an SDK ITemplate.
    /// </summary>
    public interface IAdapter
    {
        string AppId { get; set; }
        string AppKey { get; set; }
    }

    /// <summary>
    /// Push operations backed by Getui. The template builders fill in AppId and AppKey from the
    /// pushing instance, so a template should be sent by the instance that built it.
    /// </summary>
    public interface IPush
    {
        /**
		 * 推送应用相关信息
		 */
        /// <summary>
        /// 推送消息到应用
        /// </summary>
        /// <param name="template"></param>
        /// <param name="appIdList"></param>
        /// <param name="phoneTypeList"></param>
        /// <param name="provinceList"></param>
        /// <param name="tagList"></param>
        /// <returns></returns>
        string PushMessageToApp(IAdapter template, List<string> appIdList, List<string> phoneTypeList, List<string> provinceList, List<string> tagList);


        /**
		 * 消息模板
		 */

        /**
		 * 通知消息模板
		 */
        /// <summary>
        /// 返回NotificationTemplate模板
        /// 
		/// 点击通知打开第三方应用
		/// 消息模式 ： 收到通知
		/// 此处，建议仅使用<h2>title</h2>、<h2>text</h2>、<h2>transmissionContent</h2>三个属性，
		///  其他属性均使用默认设置即可，使用绑定属性时需注意相关属性的互斥关系。
		///  透传消息设置，1为强制启动应用，客户端接收到消息后就会立即启动应用；2为等待应用启动
        /// 
		/// 合并排序参考链接：http://docs.igetui.com/pages/viewpage.action?pageId=4358841
		/// 
		/// 推送栏信息可以参考一下连接：http://dev.igetui.com/?p=250 
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        IAdapter NotificationTemplate(string title, string text, string content);

        /**
		 * 链接模板(动态通知与直接打开网页)
		 */

        /// <summary>
        /// 返回LinkTemplate模板
        /// 点击通知打开应用内指定页面
        /// 消息模式：收到通知，弹窗提示，点击后打开
        /// </summary>
        /// <param name="url"></param>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        IAdapter LinkTemplate(string url, string title, string text);
        /// <summary>
        /// 返回NotyPopLoadTemplate模板
        /// 消息模式：收到通知，点击后弹出自定义图片窗口，窗口中包含跳转链接
        /// </summary>
        /// <param name="notyTitle"></param>
        /// <param name="notyContent"></param>
        /// <param name="notyIcon"></param>
        /// <param name="logoURL"></param>
        /// <param name="popTitle"></param>
        /// <param name="popContent"></param>
        /// <param name="loadTitle"></param>
        /// <param name="loadIcon"></param>
        /// <param name="loadUrl"></param>
        /// <returns></returns>
        IAdapter NotyPopLoadTemplate(string notyTitle, string notyContent, string notyIcon, string logoURL, string popTitle, string popContent, string loadTitle, string loadIcon, string loadUrl);

        /// <summary>
        /// 透传消息模板
        /// </summary>
        /// <param name="transmissionContent"></param>
        /// <returns></returns>
        IAdapter TransmissionTemplate(string transmissionContent, string title, string text);

        /**
		 * 推送给单个目标用户
		 */
        string PushMessageToSingleByClientID(IAdapter template, string clientId);

        /// <summary>
        /// Sends to one device by alias. The message is kept offline for up to 12 hours.
        /// </summary>
        string PushMessageToSingleByAlias(IAdapter template, string alias);

        /**
         * 推送消息给用户组
         */
        string PushMessageToListByClientList(IAdapter template, List<string> clientIds);

        /// <summary>
        /// Sends to a list of aliases. One content id is shared by all targets, and offline
        /// delivery is off.
        /// </summary>
        string PushMessageToListByAliasList(IAdapter template, List<string> aliass);
    }
}
