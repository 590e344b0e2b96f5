namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    #region 请求
    /// <summary>
    /// 订单请求接口
    /// </summary>
    public class OrderRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 价格Token
        /// </summary>
        public string price_token { get; set; }
        /// <summary>
        /// 订单价格(单位: 元)*此参数已废弃
        /// </summary>
        public string order_price { get; set; }
        /// <summary>
        /// 需支付金额(单位: 元)
        /// </summary>
        public string balance_paymoney { get; set; }
        /// <summary>
        /// 收件人姓名
        /// </summary>
        public string receiver { get; set; }
        /// <summary>
        /// 收件人电话
        /// </summary>
        public string receiver_phone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string note { get; set; }
        /// <summary>
        /// 回调地址
        /// </summary>
        public string callback_url { get; set; }
        /// <summary>
        /// 消息推送类型: 0.	（默认）UU优先公众号优先 1.	公众号优先 2.	短信优先 3.	优先
        /// </summary>
        public string push_type { get; set; }
        /// <summary>
        /// 与客户端商定的消息推送格式
        /// </summary>
        public string push_str { get; set; }
        /// <summary>
        /// 特殊类型: 0是普通订单, 1是通知商品到门的大订单
        /// </summary>
        public string special_type { get; set; }
        /// <summary>
        /// 收方是否参与取件: 1是必须参与,（0.	收方可单方面确定,1.	传方必须验证参与）*必须参与模式开通才有效
        /// </summary>
        public string callme_withtake { get; set; }
        /// <summary>
        /// 专属跑男手机号, 无需分配时, 传空
        /// </summary>
        public string pubusermobile { get; set; }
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
    /// 订单返回接口
    /// </summary>   
    public class OrderResponseModel : BaseResponseModel
    {
        /// <summary>
        /// UU跑腿自定义单号(唯一标识)
        /// </summary>
        public string ordercode { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string origin_id { get; set; }

    }
    #endregion
}
