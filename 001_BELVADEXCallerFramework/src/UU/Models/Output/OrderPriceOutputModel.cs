namespace BELVADEX.Caller.Framework.UU.Models.Output
{
    /// <summary>
    /// 价格查询输出模型
    /// </summary>
    public class OrderPriceOutputModel : BaseOutputModel
    {
        /// <summary>
        /// 确认返回的平台订单号
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// 预订单凭证
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 订单价格(元)
        /// </summary>
        public string Price { get; set; }
        /// <summary>
        /// 需支付金额(元)
        /// </summary>
        public string Balance { get; set; }
        /// <summary>
        /// 优惠金额(元)
        /// </summary>
        public string PriceOff { get; set; }
        /// <summary>
        /// 运费(元)
        /// </summary>
        public string FreightMoney { get; set; }
        /// <summary>
        /// 配送距离(单位: 公里)
        /// </summary>
        public string Distance { get; set; }
        /// <summary>
        /// 预订单有效时间(单位: 秒)
        /// </summary>
        public string ExpiresTime { get; set; }
    }
}
