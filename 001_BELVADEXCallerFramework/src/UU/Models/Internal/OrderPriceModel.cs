namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    #region 请求
    /// <summary>
    /// 价格查询请求模型
    /// </summary>
    public class OrderPriceRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 要发单的平台订单号
        /// </summary>
        public string origin_id { get; set; }
        /// <summary>
        /// 发货人地址
        /// </summary>
        public string from_address { get; set; }
        /// <summary>
        /// 发货人门牌号
        /// </summary>
        public string from_usernote { get; set; }
        /// <summary>
        /// 收货人地址
        /// </summary>   
        public string to_address { get; set; }
        /// <summary>
        /// 收货人门牌号
        /// </summary>
        public string to_usernote { get; set; }
        /// <summary>
        /// 城市标识
        /// </summary>
        public string city_name { get; set; }
        /// <summary>
        /// 是否预发单, 0.即时订单 1.预发单(预发单发单需传入第二步验证获取的tocken, 预发单默认提前10分钟发单)
        /// </summary>
        public string subscribe_type { get; set; }
        /// <summary>
        /// 区域标识
        /// </summary>
        public string county_name { get; set; }
        /// <summary>
        /// 预发单时间(下单时间, 要求时间格式yyyy-mm-dd hh:ii:ss)
        /// </summary>
        public string subscribe_time { get; set; }
        /// <summary>
        /// 优惠券ID(需要检查优惠券合法性)
        /// </summary>
        public string coupon_id { get; set; }
        /// <summary>
        /// 配送方式 1.	车送 2.	步行送
        /// </summary>
        public string send_type { get; set; }
        /// <summary>
        /// 目的地地址经度_高德(收件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)
        /// </summary>
        public string to_lat { get; set; }
        /// <summary>
        /// 目的地地址纬度_高德(收件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)
        /// </summary>
        public string to_lng { get; set; }
        /// <summary>
        /// 发货人所在地址纬度_高德(寄件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)
        /// </summary>
        public string from_lat { get; set; }
        /// <summary>
        /// 发货人所在地址经度_高德(寄件人纬度,详解:详解: http://ol-wiki.uupt.com/projects/open/repository/changelog)
        /// </summary>
        public string from_lng { get; set; }
        /// <summary>
        /// 用户登录授权id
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
    /// 价格查询返回模型
    /// </summary>   
    public class OrderPriceResponseModel : BaseResponseModel
    {
        /// <summary>
        /// 确认返回的平台订单号
        /// </summary>
        public string origin_id { get; set; }
        /// <summary>
        /// 预订单凭证
        /// </summary>
        public string price_token { get; set; }
        /// <summary>
        /// 订单价格(元)
        /// </summary>
        public string total_money { get; set; }
        /// <summary>
        /// 需支付金额(元)
        /// </summary>
        public string need_paymoney { get; set; }
        /// <summary>
        /// 优惠金额(元)
        /// </summary>
        public string total_priceoff { get; set; }
        /// <summary>
        /// 配送距离(单位: 公里)
        /// </summary>
        public string distance { get; set; }
        /// <summary>
        /// 运费(元)
        /// </summary>
        public string freight_money { get; set; }
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public string couponid { get; set; }
        /// <summary>
        /// 优惠券减免金额
        /// </summary>
        public string coupon_amount { get; set; }
        /// <summary>
        /// 远距离加价(元)
        /// </summary>
        public string addfee { get; set; }
        /// <summary>
        /// 物品保险价格(元)
        /// </summary>
        public string goods_insurancemoney { get; set; }
        /// <summary>
        /// 预订单有效时间(单位: 秒)
        /// </summary>
        public string expires_in { get; set; }
    }
    #endregion
}
