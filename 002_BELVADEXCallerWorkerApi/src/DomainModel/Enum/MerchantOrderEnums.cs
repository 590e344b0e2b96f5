/*
 * Maps the names of third-party order-grabbing platforms onto OrderFromEnum values, and defines
 * who cancelled an order, with display text in Description attributes.
 */
namespace DomainModel.Enum
{
    /// <summary>
    /// 订单来源（第三方平台抓单的叫法）
    /// </summary>
    public static class OrderSource
    {
        /// <summary>
        /// These constants alias OrderFromEnum values 2 to 5, so CGB and 第三方平台1 compare equal.
        /// </summary>
        public const OrderFromEnum CGB = OrderFromEnum.第三方平台1;
        public const OrderFromEnum HANGTIAN = OrderFromEnum.第三方平台2;
        public const OrderFromEnum CGBQJ = OrderFromEnum.第三方平台3;
        public const OrderFromEnum CGBWB = OrderFromEnum.第三方平台4;
    }

    /// <summary>
    /// 订单的取消方
    /// </summary>
    public enum CancelByEnum
    {
        [System.ComponentModel.Description("商户")]
        Merchant = 1,
        [System.ComponentModel.Description("客户")]
        User = 2,
        [System.ComponentModel.Description("系统")]
        System = 3,
    }
}
