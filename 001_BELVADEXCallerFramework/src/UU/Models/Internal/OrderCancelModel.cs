namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    #region 请求
    /// <summary>
    /// 取消订单请求接口
    /// </summary>
    public class OrderCancelRequestModel : BaseRequestModel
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
        /// 订单取消的原因
        /// </summary>
        public string reason { get; set; }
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
    /// 取消订单返回接口
    /// </summary>
    public class OrderCancelResponseModel : BaseResponseModel
    {
        /// <summary>
        /// UU跑腿自定义订单号
        /// </summary>
        public string order_code { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string origin_id { get; set; }
    }
    #endregion
}
