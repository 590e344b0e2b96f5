namespace BELVADEX.Caller.Framework.UU.Models.Output
{
    /// <summary>
    /// 基础输出模型类
    /// </summary>
    public class BaseOutputModel
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string Msg { get; set; }
    }
}
