using BELVADEX.Caller.Framework.BasicModels;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户地址
    /// </summary>
    public class MerchantAddress
    {
        public string Street { get; set; }

        public string HouseNumber { get; set; }

        /// <summary>行政区划代码</summary>
        public int Code { get; set; }

        public Coordinates Coordinates { get; set; }
    }
}
