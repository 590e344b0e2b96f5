/*
 * Describes one service a merchant offers: its service type id, its price as text, how it is
 * priced, and an integer Unit.
 */
using System.Web;
using DomainModel.Enum;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    public class MerchantServiceResponse
    {
        /// <summary>
        /// 服务类型Id
        /// </summary>
        public int ServiceTypeId { get; set; }

        /// <summary>
        /// 服务类型价格
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// 服务类型定价类型
        /// </summary>
        public ServicePriceTypeEnum PriceType { get; set; }

        public int Unit { get; set; }
    }
}
