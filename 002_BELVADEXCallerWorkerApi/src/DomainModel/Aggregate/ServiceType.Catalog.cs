using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    public partial class ServiceType : IServiceType
    {
        /// <summary>排序</summary>
        public int Seq { get; set; }

        /// <summary>是否商户自定义服务</summary>
        public bool IsMerchantCustom { get; set; }

        /// <summary>图标文件名</summary>
        public string Logo { get; set; }
    }
}
