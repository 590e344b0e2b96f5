using DomainModel.Aggregate;
using DomainModel.Enum;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 自定义服务项目
    /// </summary>
    public class MerchantCustomServiceResponse
    {
        /// <summary>
        /// 行业id
        /// </summary>
        public int ParentId{ get; set; }

        /// <summary>
        /// 商家名字
        /// </summary>
        public string Name { set; get; }
         /// <summary>
         /// 说明
         /// </summary>
        public string Discription { set; get; }

       /// <summary>
       /// 价格
       /// </summary>
        public string Price { set; get; }

        /// <summary>
        /// 类型
        /// </summary>
         public ServicePriceTypeEnum PriceType { set; get; }

        /// <summary>
        /// 单位
        /// </summary>
        public int Unit { set; get; }
    }
}
