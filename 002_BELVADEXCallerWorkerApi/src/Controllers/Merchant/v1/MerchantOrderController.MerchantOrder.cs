/*
 * Adds shared fields and helpers to MerchantOrderController: query objects, an assign service, a
 * DataContext and two private checks.
 */
using System.Linq;
using System.Web.Http;
using BELVADEX.Caller.Data;
using Queries.Query;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户订单接口用到的查询、数据与辅助
    /// </summary>
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// Four separate MerchantWorkerQuery instances are kept under different names; each is its
        /// own object, not a shared one.
        /// </summary>
        private readonly MerchantWorkerQuery _IMerQuery = new MerchantWorkerQuery();

        private readonly MerchantWorkerQuery _IWorkerQuery = new MerchantWorkerQuery();

        private readonly MerchantWorkerQuery _merchantRepository = new MerchantWorkerQuery();

        private readonly MerchantWorkerQuery _merchantQuery = new MerchantWorkerQuery();

        private readonly MerchantServiceOrderQuery _serviceOrderRepository = new MerchantServiceOrderQuery();

        private readonly MerchantAssignWorkerService _merchantAssignWorkerService = new MerchantAssignWorkerService();

        /// <summary>
        /// One DataContext per controller instance, and so one per request.
        /// </summary>
        private readonly DataContext context = new DataContext();

        /// <summary>
        /// 请求带的有效令牌（请求头或请求体的 Token）；没有时为 null
        /// </summary>
        private TokenPrincipal GetToken()
        {
            return TokenPrincipal.FromRequest(Request);
        }

        /// <summary>
        /// 师傅是否开通了该服务类型（未删除的服务）
        /// </summary>
        private bool CheckService(DomainModel.Aggregate.Worker worker, int serviceTypeId)
        {
            // A worker with no services, or with only deleted ones, gives false.
            return worker.Services.Any(x => !x.IsDelete && x.ServiceTypeId == serviceTypeId);
        }
    }
}
