/****************************************************
 商户订单统计接口响应信息
****************************************************/

using System.Collections.Generic;
using WebApiCommon.MethodExtension;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// 商户订单统计列表结果
    /// </summary>
    public class MerchantOrderStatisticsListResponse
    {
        /// <summary>
        /// 可交易订单
        /// </summary>
        public string OrderCount { get; set; }
        /// <summary>
        /// 线上服务收入总额(元)
        /// 
        ///       线上服务锁定交易额     
        ///       +服务费收款
        ///       +服务费收入
        ///       -全额退款
        ///       -退商品费
        ///       -被罚款
        ///       -填写+服务费,且取消
        /// 
        /// </summary>
        public string OrderIncome { get; set; }
        /// <summary>
        /// 交易记录总数
        /// </summary>
        public string ListCount { get; set; }
        /// <summary>
        /// 商户订单财务统计列表
        /// </summary>
        public List<MerchantOrderStatisticsList> Orders { get; set; }
        /// <summary>
        /// ListCount starts at "0" and Orders empty, so an empty result still serializes as a count
        /// and a list, not nulls.
        /// </summary>
        public MerchantOrderStatisticsListResponse() 
        {
            Orders = new List<MerchantOrderStatisticsList>();
            ListCount = "0";
        }
    }

    /// <summary>
    /// 商户订单财务统计
    /// </summary>
    public class MerchantOrderStatisticsList
    {
        public MerchantOrderStatisticsList()
        {
            // IsMinus defaults to "0", so a row built without a settlement reads as non-negative.
            IsMinus = "0";
        }
        public MerchantOrderStatisticsList(DomainModel.Aggregate.MerchantSettlement ms) : this()
        {
            // Order and its ServiceType must be loaded on the settlement, or these lines throw.
            OrderId = ms.Order.Id.ToString();
            OrderCode = ms.Order.OrderCode;
            ServiceName = ms.Order.ServiceType.Name;
            TradeType= ms.TradeType.GetDescriptionFromEnumValue();

            //商户端是绝对值显示，但是数据库中存储的是相反数
            TradeAmount = ms.TradeAmount.ToAppDisplay();
            // TradeAmount is shown as an absolute value, so the sign travels separately here: for
            // example -12.50 shows "12.50" with IsMinus "1".
            IsMinus = ms.IsMinus ? "1" : "0";
            // The trade time is formatted for the app by the shared date converter, the same one
            // call records use.
            TradeTime = Utility.ConvertDateTime(ms.TradeTime);
        }

        /// <summary>
        /// 订单Id
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderCode { get; set; }

        /// <summary>
        /// 服务大类名称
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public string TradeType { get; set; }

        /// <summary>
        /// 金额(元)
        /// </summary>
        public string TradeAmount { get; set; }
        /// <summary>
        /// 是否为负数 1 是  0否
        /// </summary>
        public string IsMinus { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string TradeTime { get; set; }
    }
}
