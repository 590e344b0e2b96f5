using System.Collections.Generic;
using BELVADEX.Caller.WorkerApi.Models.Client;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    public partial class MerchantSettlementDetailResponse
    {
        /// <summary>详情各行（标题、内容），按显示顺序</summary>
        public List<SettlementDetailResponse> SettlementDetail { get; set; } = new List<SettlementDetailResponse>();
    }
}
