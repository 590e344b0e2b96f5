/*
 * Adds a contact phone, sign-up status, enable and order-taking switches, and a default share
 * ratio to Merchant.
 */
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Merchant
    {
        /// <summary>联系手机</summary>
        public string MobilePhone { get; set; }

        /// <summary>入驻状态（MerchantStatus：1 已入驻）</summary>
        public int Status { get; set; } = MerchantStatus.Verified;

        /// <summary>
        /// Defaults to true, so a newly built merchant is enabled.
        /// </summary>
        public bool IsEnable { get; set; } = true;

        /// <summary>是否接单</summary>
        public bool AllowAcceptOrder { get; set; } = true;

        /// <summary>默认分成比例</summary>
        public decimal Rake { get; set; }
    }
}
