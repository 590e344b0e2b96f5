namespace BELVADEX.Caller.WorkerApi.Models.Pay.Alipay
{
    /// <summary>
    /// 当面付的交易结果
    /// </summary>
    public enum ResultEnum
    {
        /// <summary>支付成功</summary>
        SUCCESS,
        /// <summary>支付失败</summary>
        FAILED,
        /// <summary>结果未知（网络异常等）</summary>
        UNKNOWN
    }
}
