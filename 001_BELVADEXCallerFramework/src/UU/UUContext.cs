/*
 * Reads the UU settings from appSettings on every access and builds each API endpoint by appending
 * a fixed path to ApiUrl. IsDebug is false when unset, but throws FormatException for any value
 * that is not true or false.
 */
using System;
using System.Configuration;

namespace BELVADEX.Caller.Framework.UU
{
    /// <summary>
    /// UU跑腿配置（appSettings：UUAppId、UUAppSecret、UUOpenID、UUIsDebug、UUCallbackUrl、UUApiUrl）
    /// </summary>
    public static class UUContext
    {
        public static string AppId => ConfigurationManager.AppSettings["UUAppId"];

        public static string AppSecret => ConfigurationManager.AppSettings["UUAppSecret"];

        /// <summary>
        /// 用户绑定后得到的 openid
        /// </summary>
        public static string OpenID => ConfigurationManager.AppSettings["UUOpenID"];

        /// <summary>
        /// 调试模式：订单接口返回示例数据，不请求UU
        /// </summary>
        public static bool IsDebug => Convert.ToBoolean(ConfigurationManager.AppSettings["UUIsDebug"] ?? "false");

        /// <summary>
        /// 订单状态回调地址
        /// </summary>
        public static string CallbackUrl => ConfigurationManager.AppSettings["UUCallbackUrl"];

        /// <summary>
        /// 接口地址
        /// </summary>
        public static string ApiUrl => ConfigurationManager.AppSettings["UUApiUrl"];

        /// <summary>
        /// Each path starts with '/', so ApiUrl is used without a trailing slash. If ApiUrl is
        /// missing, the result is just the path, for example /getorderprice, because concatenating
        /// null gives an empty string.
        /// </summary>
        public static string GetOrderPriceUrl => ApiUrl + "/getorderprice";

        public static string AddOrderUrl => ApiUrl + "/addorder";

        public static string CancelOrderUrl => ApiUrl + "/cancelorder";

        public static string GetOrderDetailUrl => ApiUrl + "/getorderdetail";

        public static string BindUserApplyUrl => ApiUrl + "/binduserapply";

        public static string BindUserSubmitUrl => ApiUrl + "/bindusersubmit";

        public static string CancelBindUrl => ApiUrl + "/cancelbind";
    }
}
