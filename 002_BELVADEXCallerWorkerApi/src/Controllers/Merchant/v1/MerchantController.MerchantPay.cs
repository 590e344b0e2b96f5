/*
 * Adds four query objects to MerchantController. Web API creates a controller per request, so each
 * request gets its own fresh set.
 */
using System.Web.Http;
using BELVADEX.Caller.WorkerApi.Framework.QueryModel.Merchants;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantController : ApiController
    {
        private readonly MerchantSettlementListQuery _merchantSettlementListQuery = new MerchantSettlementListQuery();

        private readonly AccountWithdrawalsQuery _accountWithdrawalsQuery = new AccountWithdrawalsQuery();

        private readonly PaymentRecordQuery _paymentRecordQuery = new PaymentRecordQuery();

        private readonly ServiceServerQuery _serviceServerQuery = new ServiceServerQuery();
    }
}
