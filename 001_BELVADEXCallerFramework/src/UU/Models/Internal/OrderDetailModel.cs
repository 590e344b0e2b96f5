namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    #region 请求
    /// <summary>
    /// 订单信息查询请求接口
    /// </summary>
    public class OrderDetailRequestModel : BaseRequestModel
    {
        /// <summary>
        /// UU跑腿订单号,  *UU跑腿订单号与平台订单号不能同时为空
        /// </summary>
        public string order_code { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string origin_id { get; set; }
        /// <summary>
        /// 用户授权id
        /// </summary>
        public string openid
        {
            get
            {
                return UUContext.OpenID;
            }
        }
    }

    #endregion

    #region 返回

    /// <summary>
    /// 订单信息查询返回接口
    /// </summary>
    public class OrderDetailResponseModel : BaseResponseModel
    {
        /// <summary>
        /// UU跑腿自定义订单号
        /// </summary>
        public string order_code { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string origin_id { get; set; }
        /// <summary>
        /// 寄件人地址
        /// </summary>
        public string from_address { get; set; }
        /// <summary>
        /// 寄件人地址纬度
        /// </summary>
        public string from_lat { get; set; }
        /// <summary>
        /// 寄件人地址经度
        /// </summary>
        public string from_lng { get; set; }
        /// <summary>
        /// 收件人地址
        /// </summary>
        public string to_address { get; set; }
        /// <summary>
        /// 收件人地址纬度
        /// </summary>
        public string to_lat { get; set; }
        /// <summary>
        /// 收件人地址经度
        /// </summary>
        public string to_lng { get; set; }
        /// <summary>
        /// 配送距离(单位: 公里)
        /// </summary>
        public string distance { get; set; }
        /// <summary>
        /// 订单价格(单位: 元)
        /// </summary>
        public string order_price { get; set; }
        /// <summary>
        /// 收方姓名
        /// </summary>
        public string receiver { get; set; }
        /// <summary>
        /// 收方手机
        /// </summary>
        public string receiver_phone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string note { get; set; }
        /// <summary>
        /// 优惠金额(单位: 元)
        /// </summary>
        public string price_off { get; set; }
        /// <summary>
        /// 订单状态(待接单=1,待取货=2,配送中=3,已完成=4,已取消=5, 已过期=7)
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public string add_time { get; set; }
        /// <summary>
        /// 送达时间
        /// </summary>
        public string finish_time { get; set; }
        /// <summary>
        /// 评价星级 1,2,3,4,5
        /// </summary>
        public string start_level { get; set; }
        /// <summary>
        /// 评价内容
        /// </summary>
        public string comment_note { get; set; }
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
        /// 配送方式 1车送 2步行送
        /// </summary>
        public string send_type { get; set; }
        /// <summary>
        /// 配送员最近位置
        /// </summary>
        public string driver_lastloc { get; set; }
    }
    #endregion
}
