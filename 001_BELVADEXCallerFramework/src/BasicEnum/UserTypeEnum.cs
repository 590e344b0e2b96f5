/*
 * User types with four distinct values and many alias names for them. Every alias carries the same
 * Description as the value it copies, so GetDescriptionFromEnumValue gives one text per value
 * whichever name ToString picks.
 */
using System.ComponentModel;

namespace BELVADEX.Caller.Framework.BasicEnum
{
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum UserTypeEnum
    {
        [Description("客户")]
        Client = 1,
        [Description("师傅")]
        Worker = 2,
        [Description("商户")]
        Merchant = 3,
        [Description("平台管理员")]
        SiteAdministrator = 4,
        [Description("商户")]
        商户 = Merchant,
        [Description("客户")]
        Consumer = Client,
        // 订单的服务者类型（Order 部分）：个人师傅为 Worker，商户（服务商）的订单为 Merchant
        [Description("师傅")]
        员工 = Worker,
        [Description("商户")]
        ServiceProvider = Merchant,
        [Description("商户")]
        WorkerGroup = Merchant,
        [Description("商户")]
        服务商 = Merchant,
        [Description("商户")]
        MERCHANT = Merchant,
    }
}
