/*
 * Adds a merchant's operating and payout details to Merchant: its linked User and Agent, its
 * address, bank and aliPay accounts, the services it offers with prices and deposits, and four
 * groups of pictures. MerchantService and MerchantPicture rows point back through MerchantId.
 * Collections start as empty lists so they can be added to at once, while Address, User and Agent
 * stay null until set.
 */
using System.Collections.Generic;
using BELVADEX.Caller.Framework.BasicModels;
using DomainModel.Contract;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Merchant
    {
        public User User { get; set; }

        /// <summary>商户名称</summary>
        public string Name { get; set; }

        /// <summary>累计接单次数</summary>
        public int OrderCount { get; set; }

        /// <summary>电话呼叫量</summary>
        public int CallCount { get; set; }

        /// <summary>呼叫排名（0-1）</summary>
        public float CalledTop { get; set; }

        /// <summary>是否可以被回访</summary>
        public bool IsCanBeCall { get; set; }

        public bool IsProvideInvoice { get; set; }

        /// <summary>服务距离</summary>
        public string ServiceDistance { get; set; }

        /// <summary>微信服务号绑定</summary>
        public string WxServerNumber { get; set; }

        /// <summary>法人姓名</summary>
        public string LegalName { get; set; }

        /// <summary>开户银行</summary>
        public string BankOfDeposit { get; set; }

        /// <summary>银行账号</summary>
        public string BankAccount { get; set; }

        public string aliPayAccount { get; set; }

        public string aliPayRealname { get; set; }

        /// <summary>
        /// Nullable, so a merchant need not belong to an agent. Agent is the navigation property
        /// for the same link.
        /// </summary>
        public int? AgentId { get; set; }

        public Agent Agent { get; set; }

        public MerchantAddress Address { get; set; }

        public IList<MerchantService> Services { get; set; } = new List<MerchantService>();

        /// <summary>
        /// The four picture lists share the MerchantPicture type and are told apart only by which
        /// property holds them.
        /// </summary>
        public List<MerchantPicture> BusinessLicensePictures { get; set; } = new List<MerchantPicture>();

        public List<MerchantPicture> FacadePictures { get; set; } = new List<MerchantPicture>();

        public List<MerchantPicture> InternalPictures { get; set; } = new List<MerchantPicture>();

        public List<MerchantPicture> ServicePictures { get; set; } = new List<MerchantPicture>();
    }

    /// <summary>
    /// 商户地址
    /// </summary>
    public class MerchantAddress
    {
        public string Street { get; set; }

        public string HouseNumber { get; set; }

        /// <summary>行政区划码</summary>
        public int Code { get; set; }

        public Coordinates Coordinates { get; set; }
    }

    /// <summary>
    /// 商户服务（价格、保证金）
    /// </summary>
    public class MerchantService
    {
        public int Id { get; set; }

        public int MerchantId { get; set; }

        /// <summary>
        /// ServiceTypeId and the ServiceType navigation property describe the same link.
        /// </summary>
        public int ServiceTypeId { get; set; }

        public ServiceType ServiceType { get; set; }

        /// <summary>
        /// Price goes with PriceType and PriceCalcuType. PriceType is nullable, so a service may
        /// have a price with no price type set.
        /// </summary>
        public decimal Price { get; set; }

        public ServicePriceTypeEnum? PriceType { get; set; }

        public PriceCalcuTypeEnum PriceCalcuType { get; set; }

        /// <summary>
        /// Nullable, so a service can lack its own settle ratio.
        /// </summary>
        public decimal? ServiceTypeSettleRatio { get; set; }

        public int Unit { get; set; }

        /// <summary>保证金</summary>
        public decimal AssuranceAmount { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 商户图片
    /// </summary>
    public class MerchantPicture : IPicture
    {
        public int Id { get; set; }

        public int MerchantId { get; set; }

        public string Name { get; set; }
    }
}
