/*
 * Lists a merchant's workers. The constructor starts Workers as an empty list, so callers can add
 * to it without a null check.
 */
using DomainModel.Enum;
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    public partial class MerchantWorkerListResponse
    {
        public List<MerchantWorkerInfo> Workers { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public MerchantWorkerListResponse()
        {
            Workers = new List<MerchantWorkerInfo>();
        }
    }
}
