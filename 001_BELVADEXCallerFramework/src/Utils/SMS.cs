using Stubs;

namespace BELVADEX.Caller.Framework.Utils
{
    /// <summary>
    /// 短信发送（短信网关替身：每条短信记入站点 App_Data/outbox.log）
    /// </summary>
    public class SMS
    {
        private static readonly SMS _instance = new SMS();

        /// <summary>
        /// 当前对象实例
        /// </summary>
        public static SMS _ => _instance;

        /// <summary>
        /// 当前对象实例
        /// </summary>
        public static SMS Instance => _instance;

        /// <summary>
        /// 当前对象实例
        /// </summary>
        public static SMS Send => _instance;

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="mobile">手机号</param>
        /// <param name="content">短信内容</param>
        /// <param name="flag">是否验证码短信</param>
        public bool SendSMS(string mobile, string content, bool flag = false)
        {
            Outbox.Write("SMS", mobile, content);
            return true;
        }
    }
}
