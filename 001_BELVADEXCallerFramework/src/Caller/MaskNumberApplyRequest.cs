/*
 * Request for a mask number that links two real numbers under one app id. The constructor sets the
 * three required values, and the nullable options stay null unless the caller assigns them.
 */
namespace BELVADEX.Caller.Framework.Caller
{
    /// <summary>
    /// 小号请求类
    /// </summary>
    public class MaskNumberApplyRequest
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MaskNumberApplyRequest(string appId, string realNumA, string realNumB)
        {
            this.appId = appId;
            this.realNumA = realNumA;
            this.realNumB = realNumB;
        }
        //这里主要配置参数
        public string appId { get; set; }
        public string realNumA { get; set; }
        public string realNumB { get; set; }
        public int? needRecord { get; set; }
        public int? validTime { get; set; }
        public int? areaCode { get; set; }
    }
}
