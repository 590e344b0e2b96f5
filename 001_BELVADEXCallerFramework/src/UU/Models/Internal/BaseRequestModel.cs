namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    /// <summary>
    /// 请求基础模型
    /// </summary>
    public class BaseRequestModel
    {
        /// <summary>
        /// 签名字符串
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 随机字符串, 不长于32位
        /// </summary>
        public string nonce_str
        {
            get
            {
                return _nonceStr;
            }
        }
        private readonly string _nonceStr = System.Guid.NewGuid().ToString("N");
        /// <summary>
        /// 时间(单位: 秒)
        /// </summary>
        public string timestamp { get; set; }
        /// <summary>
        /// 应用标识
        /// </summary>
        public string appid
        {
            get
            {
                return UUContext.AppId;
            }
        }
    }
}
