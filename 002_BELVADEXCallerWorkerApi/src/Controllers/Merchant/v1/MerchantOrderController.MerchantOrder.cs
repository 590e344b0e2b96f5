using System.Linq;
using System.Web.Http;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户订单接口用到的辅助
    /// </summary>
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// 师傅是否开通了该服务类型（未删除的服务）
        /// </summary>
        private bool CheckService(DomainModel.Aggregate.Worker worker, int serviceTypeId)
        {
            return worker.Services.Any(x => !x.IsDelete && x.ServiceTypeId == serviceTypeId);
        }
    }
}
