namespace BELVADEX.Caller.Framework.UU.Models.Output
{
    /// <summary>
    /// 取消订单输出模型
    /// </summary>
    public class OrderCancelOutputModel : BaseOutputModel
    {
        /// <summary>
        /// UU跑腿自定义订单号
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string OrderId { get; set; }
    }
}
