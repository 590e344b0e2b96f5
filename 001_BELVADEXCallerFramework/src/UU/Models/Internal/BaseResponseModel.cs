namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    /// <summary>
    /// 返回基础模型
    /// </summary>
    public class BaseResponseModel
    {
        /// <summary>
        /// 随机数
        /// </summary>
        public string nonce_str { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 应用标识
        /// </summary>
        public string appid { get; set; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string return_msg { get; set; }
        /// <summary>
        /// 返回码
        /// </summary>
        public string return_code { get; set; }
    }
}
