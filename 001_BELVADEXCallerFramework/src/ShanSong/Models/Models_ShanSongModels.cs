using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.Framework.ShanSong.Models
{
    /// <summary>
    /// 闪送输出类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseResponseModel<T>
    {
        /// <summary>
        /// 状态码，ER 为失败
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 错误消息
        /// </summary>
        public string errMsg { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public int errCode { get; set; }
        /// <summary>
        /// 业务数据
        /// </summary>
        public T data { get; set; }
    }

    #region 预算接口
    /// <summary>
    /// 预算接口数据
    /// </summary>
    public class CalcRequestModel
    {
        /// <summary>
        /// Serialized as the nested "order" object. calc and save both send this body.
        /// </summary>
        public OrderRequestModel order { get; set; }
        /// <summary>
        /// 合作方编号
        /// </summary>
        public string partnerNo { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string signature { get; set; }

        /// <summary>
        /// order exists from construction, so ShanSongHelper sets its fields right after new
        /// without null checks.
        /// </summary>
        public CalcRequestModel()
        {
            order = new OrderRequestModel();
        }
    }

    /// <summary>
    /// 订单信息
    /// </summary>
    public class OrderRequestModel
    {
        /// <summary>
        /// 业务方订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 加价金额
        /// </summary>
        public int addition { get; set; }
        /// <summary>
        /// 需求描述
        /// </summary>
        public string goods { get; set; }
        /// <summary>
        /// 物品重量(单位kg)
        /// </summary>
        public int weight { get; set; }
        /// <summary>
        /// 预约时间     yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string appointTime { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 商户信息
        /// </summary>
        public MerchantRequestModel merchant { get; set; }
        /// <summary>
        /// 收件人
        /// </summary>
        public List<ReceiverAddressRequestModel> receiverList { get; set; }
        /// <summary>
        /// 发件人
        /// </summary>
        public SendAddressRequestModel sender { get; set; }

        /// <summary>
        /// Nested parts exist from the start, so an unset part serializes as an empty object or
        /// list rather than null. ShanSongHelper replaces merchant and sender and appends one
        /// receiver.
        /// </summary>
        public OrderRequestModel()
        {
            merchant = new MerchantRequestModel();
            receiverList = new List<ReceiverAddressRequestModel>();
            sender = new SendAddressRequestModel();
        }
    }

    /// <summary>
    /// 商户信息
    /// </summary>
    public class MerchantRequestModel
    {
        /// <summary>
        /// 商户编号
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 商户名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 商户密钥
        /// </summary>
        public string token { get; set; }
    }

    /// <summary>
    /// 收件人地址
    /// </summary>
    public class ReceiverAddressRequestModel
    {
        /// <summary>
        /// 收件人地址
        /// </summary>
        public string addr { get; set; }
        /// <summary>
        /// 门牌号
        /// </summary>
        public string addrDetail { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        public string lat { get; set; }
        /// <summary>
        /// 经度
        /// </summary>
        public string lng { get; set; }
        /// <summary>
        /// 收件人手机号
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        ///  收件人姓名
        /// </summary>
        public string name { get; set; }
    }

    /// <summary>
    /// 发件人地址
    /// </summary>
    public class SendAddressRequestModel
    {
        /// <summary>
        /// 详细地址
        /// </summary>
        public string addr { get; set; }
        /// <summary>
        /// 门牌号
        /// </summary>
        public string addrDetail { get; set; }
        /// <summary>
        /// 取件城市
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 纬坐标
        /// </summary>
        public string lat { get; set; }
        /// <summary>
        /// 经坐标
        /// </summary>
        public string lng { get; set; }
        /// <summary>
        /// 寄件人手机号
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 寄件人姓名
        /// </summary>
        public string name { get; set; }
    }

    /// <summary>
    /// 预算接口输出类
    /// </summary>
    public class CalcResponseModel : BaseResponseModel<CalcResponse>
    {

    }

    /// <summary>
    /// 业务数据
    /// </summary>
    public class CalcResponse
    {
        /// <summary>
        /// 总预算价格
        /// </summary>
        public decimal amount { get; set; }
        /// <summary>
        /// 订单距离（公里）
        /// <para>如果获取不到距离则值为0.0</para>
        /// </summary>
        public float distance { get; set; }
        /// <summary>
        /// 计费重量（公斤）
        /// </summary>
        public float weight { get; set; }
        /// <summary>
        /// 使用优惠券金额
        /// </summary>
        public decimal cutAmount { get; set; }
        /// <summary>
        /// 预约时间
        /// </summary>
        public string appointTime { get; set; }
    }

    #endregion

    #region 取消订单
    /// <summary>
    /// 取消订单输出类
    /// </summary>
    public class CancelResponseModel : BaseResponseModel<CancelResponse>
    {

    }
    /// <summary>
    /// 业务数据
    /// </summary>
    public class CancelResponse
    {
        /// <summary>
        /// 是否收费 0- 不收费 1- 收费
        /// </summary>
        public int isCharge { get; set; }
        /// <summary>
        /// 违约金
        /// </summary>
        public decimal amount { get; set; }
    }
    #endregion

    #region 获取取件码
    /// <summary>
    /// 获取取件码输出类
    /// </summary>
    public class InfoResponseModel : BaseResponseModel<InfoResponse>
    {

    }

    /// <summary>
    /// 业务数据
    /// </summary>
    public class InfoResponse
    {
        /// <summary>
        /// 订单状态描述
        /// </summary>
        public string orderStatusTxt { get; set; }
        /// <summary>
        /// 快递员手机号
        /// </summary>
        public string courier { get; set; }
        /// <summary>
        /// 快递员姓名
        /// </summary>
        public string courierName { get; set; }
        /// <summary>
        /// 取件密码
        /// </summary>
        public string pickupPassword { get; set; }

        /// <summary>
        /// 订单状态,待接取: ORDER_WAIT; 已接取: ORDER_GET; 已到取件地: ORDER_FACTORY; 配送中: ORDER_AGENT; 配送成功: ORDER_SIGN; 配送失败: ORDER_UNUSUAL
        /// </summary>
        public string orderStatus { get; set; }
    }
    #endregion

    #region 下单接口
    /// <summary>
    /// 下单接口输出类
    /// </summary>
    public class SaveResponseModel : BaseResponseModel<string>
    {

    }
    #endregion

    /// <summary>
    /// 闪送回调接口-返回类
    /// </summary>
    public class ShanSongCallbackOutputModel : BaseResponseModel<object>
    {
    }

    /// <summary>
    /// 闪送回调接口-传入类
    /// </summary>
    public class ShanSongCallbackInputModel  
    {
        /// <summary>
        /// 合作方编号
        /// </summary>
        public string partnerno { get; set; }

        /// <summary>
        /// 业务方订单号
        /// </summary>
        public string orderno { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string signature { get; set; }
        /// <summary>
        /// 内部订单流水号
        /// </summary>
        public string issorderno { get; set; }
        /// <summary>
        /// 订单状态, 待接取: ORDER_WAIT; 已接取: ORDER_GET; 已到取件地: ORDER_FACTORY; 配送中: ORDER_AGENT; 配送成功: ORDER_SIGN; 配送失败: ORDER_UNUSUAL;商家取消: ORDER_MERCHANT_CANCEL
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 订单状态码, 0 待接单. 1揽件中; 2 已揽件; 3 配送中; 4 已完成; 7 异常; 8 已取消
        /// </summary>
        public string statuscode { get; set; }
    }

}
