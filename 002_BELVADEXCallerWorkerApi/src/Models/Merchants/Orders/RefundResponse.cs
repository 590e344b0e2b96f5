/****************************************************
 退款接口响应信息
****************************************************/

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// 退款结果
    /// </summary>
    public class RefundResponse
    {
        /// <summary>
        /// 退款状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 退款金额
        /// </summary>
        public string Money { get; set; }
    }
}
