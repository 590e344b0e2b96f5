/****************************************************
 商户订单统计接口响应信息
****************************************************/
namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// 订单统计结果
    /// </summary>
    public class MerchantOrderStatisticsResponse
    {
        /// <summary>
        /// 浙江订单统计
        /// </summary>
        public MerchantZjOrderStatistics ZjOrder { get; set; }
        /// <summary>
        /// 微信订单统计
        /// </summary>
        public MerchantWxOrderStatistics WxOrder { get; set; }

        /// <summary>
        /// Both sub-statistics are created up front so the response always carries both objects,
        /// even when their counts and incomes are unset.
        /// </summary>
        public MerchantOrderStatisticsResponse()
        {
            ZjOrder = new MerchantZjOrderStatistics();
            WxOrder = new MerchantWxOrderStatistics();
        }
    }

    /// <summary>
    /// 商户浙江订单统计信息
    /// </summary>
    public class MerchantZjOrderStatistics
    {
        /// <summary>
        /// 订单总数
        /// </summary>
        public string OrderCount { get; set; }

        /// <summary>
        /// 订单收入
        /// </summary>
        public string OrderIncome { get; set; }
    }

    /// <summary>
    /// 商户微信订单统计信息
    /// </summary>
    public class MerchantWxOrderStatistics
    {
        /// <summary>
        /// 订单总数
        /// </summary>
        public string OrderCount { get; set; }

        /// <summary>
        /// 订单收入
        /// </summary>
        public string OrderIncome { get; set; }
    }
}
