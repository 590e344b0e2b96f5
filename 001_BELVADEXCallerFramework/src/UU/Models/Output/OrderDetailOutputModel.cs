namespace BELVADEX.Caller.Framework.UU.Models.Output
{
    /// <summary>
    /// 订单信息查询输出模型
    /// </summary>
    public class OrderDetailOutputModel : BaseOutputModel
    {
        /// <summary>
        /// UU跑腿自定义订单号
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// 寄件人地址
        /// </summary>
        public string FromAddress { get; set; }
        /// <summary>
        /// 寄件人地址纬度
        /// </summary>
        public string FromLat { get; set; }
        /// <summary>
        /// 寄件人地址经度
        /// </summary>
        public string FromLng { get; set; }
        /// <summary>
        /// 收件人地址
        /// </summary>
        public string ToAddress { get; set; }
        /// <summary>
        /// 收件人地址纬度
        /// </summary>
        public string ToLat { get; set; }
        /// <summary>
        /// 收件人地址经度
        /// </summary>
        public string ToLng { get; set; }
        /// <summary>
        /// 配送距离
        /// </summary>
        public string Distance { get; set; }
        /// <summary>
        /// 订单金额
        /// </summary>
        public string Price { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string PriceOff { get; set; }
        /// <summary>
        /// 收件人
        /// </summary>
        public string Receiver { get; set; }
        /// <summary>
        /// 收件人电话
        /// </summary>
        public string ReceiverPhone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// 订单状态: [null, 待调度, null, 已接单, null, 已到达, 已取货, 已完成, 取件人收货, null, 已取消]
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 订单状态描述
        /// </summary>
        public string StateMsg { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public string AddTime { get; set; }
        /// <summary>
        /// 送达时间
        /// </summary>
        public string FinishTime { get; set; }
        /// <summary>
        /// 配送人姓名
        /// </summary>
        public string DriverName { get; set; }
        /// <summary>
        /// 配送人码子
        /// </summary>
        public string DriverNum { get; set; }
        /// <summary>
        /// 配送人手机号
        /// </summary>
        public string DriverMobile { get; set; }
        /// <summary>
        /// 配送员最近位置
        /// </summary>
        public string DriverLastLocation { get; set; }
    }
}
