/*
 * Holds order settlement statistics, split into platform orders (ZjOrder) and WeChat orders
 * (WxOrder). Each MerchantOrderStatisticsList carries the total income, the credited and
 * still-frozen income, and one MerchantOrderStatistics entry per day, with separate statistics for
 * each order kind.
 */
using System.Collections.Generic;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;

namespace BELVADEX.Caller.WorkerApi.Models.OrderModels
{
    /// <summary>
    /// （抢单、订单）结算列表：平台订单与微信订单各一份
    /// </summary>
    public class MerchantOrderStatisticsListResponse
    {
        /// <summary>平台订单</summary>
        public MerchantOrderStatisticsList ZjOrder { get; set; }

        /// <summary>微信订单</summary>
        public MerchantOrderStatisticsList WxOrder { get; set; }
    }

    /// <summary>
    /// 一类订单的结算：近7天的总收入、已到账收入、待解冻收入和每天的统计
    /// </summary>
    public class MerchantOrderStatisticsList
    {
        /// <summary>
        /// Not initialized, so the list is null until the caller assigns the daily entries.
        /// </summary>
        public List<MerchantOrderStatistics> List { get; set; }

        /// <summary>总收入</summary>
        public decimal TotalOrderIncome { get; set; }

        /// <summary>已到账收入</summary>
        public string OrderIncome { get; set; }

        /// <summary>待解冻收入</summary>
        public string WaitFreezeIncome { get; set; }
    }

    /// <summary>
    /// 一天的订单统计
    /// </summary>
    public class MerchantOrderStatistics
    {
        /// <summary>日期（MM月dd日）</summary>
        public string DateTimeOrder { get; set; }

        public MerchantZjOrderStatistics ZjOrder { get; set; }

        public MerchantWxOrderStatistics WxOrder { get; set; }
    }
}
