/*
 * Assigns a worker and order to a merchant, which is looked up by its master id after the caller's
 * merchant token has been checked. Parsing, the token check, the ownership check and the service
 * call run in that order inside one try. Any exception is logged and answered with the generic
 * busy message at the end.
 */
using System;
using DomainModel.Common;
using Hangfire;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.Framework.Token;
using Queries.Query;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {        
        public async Task<BaseResponse<object>> PostAssignOrderToMerchant(JObject obj)
        {
            try
            {
                // These casts throw when a field is missing or has the wrong type. That happens
                // before the token check, and the catch turns it into the busy response.
                long id = (long)obj["id"]; // 商户ID
                int workerId = (int)obj["workerId"];
                Guid orderId = (Guid)obj["orderId"];

                var tokenResponse = await TokenFactory.Create().VerifyToken(Request, new string[] { "merchant" });
                if (tokenResponse.Action != ActionResult.SUCCESS)
                {
                    return new BaseResponse<object>(new Meta()
                    {
                        Code = (int)tokenResponse.Action,
                        Message = tokenResponse.Message
                    }, null);
                }
                
                var merchant = await _merchantQuery.GetMerchantByMasterIdAsync(id);
                // A merchant whose id maps through MasterMerchant.MerchantIdOf to a different
                // merchant than the token's is refused the same way as a missing one.
                if (merchant == null || merchant.Id == Guid.Empty || MasterMerchant.MerchantIdOf(merchant.Id) != tokenResponse.Token.MerchantId)
                {
                    return new BaseResponse<object>(new Meta()
                    {
                        Code = (int)ActionResult.ERROR,
                        Message = "对不起没有找到有关商户。"
                    }, null);                    
                }

                var assign = await _merchantAssignWorkerService.AssignWorkerToMerchant(merchant.Id, workerId, orderId);
                
                // Data is true whenever the service returns, even if assign.Action reports
                // failure, so callers must read Code.
                return new BaseResponse<object>(new Meta()
                {
                    Message = assign.Message,
                    Code = (int)assign.Action
                }, true);
            }
            catch (Exception exception)
            {
                LoggerHelper.Error(exception.Message, exception);
            }

            return new BaseResponse<object>(new Meta()
            {
                Code = (int)ActionResult.ERROR,
                Message = "系统忙请稍后再试！"
            }, null);
        }

    }
}
