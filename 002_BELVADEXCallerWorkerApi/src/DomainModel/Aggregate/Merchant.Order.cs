using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Merchant
    {
        public User User { get; set; }

        public string Name { get; set; }

        /// <summary>联系手机</summary>
        public string MobilePhone { get; set; }

        /// <summary>入驻状态（MerchantStatus：1 已入驻）</summary>
        public int Status { get; set; } = MerchantStatus.Verified;

        public bool IsEnable { get; set; } = true;

        /// <summary>是否接单</summary>
        public bool AllowAcceptOrder { get; set; } = true;

        /// <summary>默认分成比例</summary>
        public decimal Rake { get; set; }

        /// <summary>商户开通的服务（工种与价格）</summary>
        public List<MerchantService> Services { get; set; } = new List<MerchantService>();
    }

    /// <summary>
    /// 商户开通的服务
    /// </summary>
    public class MerchantService
    {
        public int Id { get; set; }

        public int MerchantId { get; set; }

        public int ServiceTypeId { get; set; }

        public decimal Price { get; set; }

        public ServicePriceTypeEnum? PriceType { get; set; }

        public PriceCalcuTypeEnum PriceCalcuType { get; set; }

        public decimal? ServiceTypeSettleRatio { get; set; }
    }
}
