namespace BELVADEX.Caller.Framework.UU.Models.Output
{
    /// <summary>
    /// 发布订单输出模型
    /// </summary>
    public class OrderRaiseOutputModel : BaseOutputModel
    {
        /// <summary>
        /// UU跑腿自定义单号(唯一标识)
        /// </summary>
        public string OrderCode { get; set; }

        /// <summary>
        /// 平台订单号
        /// </summary> 
        public string OrderId { get; set; }
    }
}
