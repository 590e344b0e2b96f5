namespace BELVADEX.Caller.Framework.UU.Models.Input
{
    /// <summary>
    /// 订单状态回调
    /// </summary>
    public class OrderCallbackInputModel  
    {
        /// <summary>
        /// UU跑腿自定义订单号
        /// </summary>
        public string order_code { get; set; }
        /// <summary>
        /// 配送人姓名
        /// </summary>
        public string driver_name { get; set; }
        /// <summary>
        /// 配送人码子
        /// </summary>
        public string driver_jobnum { get; set; }
        /// <summary>
        /// 配送人手机号
        /// </summary>
        public string driver_mobile { get; set; }
        /// <summary>
        /// 订单状态(订单状态(待接单=1,待取货=2,配送中=3,已完成=4,已取消=5, 已过期=7))
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 订单状态描述
        /// </summary>
        public string state_text { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string origin_id { get; set; }
        /// <summary>
        /// 随机字符串
        /// </summary>
        public string nonce_str { get; set; }
        /// <summary>
        /// 签名字符串
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 应用标识
        /// </summary>
        public string appid { get; set; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string return_msg { get; set; }
        /// <summary>
        /// 返回码
        /// </summary>
        public string return_code { get; set; }
    }
}
