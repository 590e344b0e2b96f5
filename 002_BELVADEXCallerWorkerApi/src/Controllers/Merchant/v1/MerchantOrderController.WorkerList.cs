/*
 * Returns a merchant's workers who offer a requested service type. The token's user identifies the
 * merchant, and that merchant's workers are fetched, filtered by service and mapped to response
 * items. Exceptions raised inside the try become an error response.
 */
using DomainModel.Aggregate;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Filter;
using BELVADEX.Caller.WorkerApi.Models.Merchants;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
     /// <summary>
    /// 商户管理工人API 安卓ios使用
    /// </summary>
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// 商户获取所有/空闲工人列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [TokenAuthorize(applicationName: "WorkerApi", functionName: "Orders", actionName: "_MerchantGetWorkerList")]
        public async Task<BaseResponse<MerchantWorkerListResponse>> MerchantGetWorkerList(JObject obj)
        {
            var token = SecurityHelper.GetToken();
            var merchant = await _IMerQuery.QueryTaolifeMByUserIdAsync(token.GetUserId());
            // Parsing happens before the try, so a missing or non-numeric serviceTypeId throws out
            // of the action instead of producing the error response.
            var serviceTypeId = int.Parse(obj["serviceTypeId"].ToString());
            var meta = new Meta()
            {
                Code = 0,
                Message = "查询成功"
            };
            try
            {
                var workers = await _IWorkerQuery.QueryWorkersByMerchantIdAsync(merchant.Id);
                // Keeps a worker if any of its non-deleted services matches the type; a worker
                // whose only matching service is deleted is dropped.
                workers = workers.Where(x => x.Services.Any(a => !a.IsDelete && a.ServiceTypeId == serviceTypeId)).ToList();
                var model = new MerchantWorkerListResponse
                {
                   Workers=workers.Select(x => new MerchantWorkerInfo(x)).ToList()
                };
                return new BaseResponse<MerchantWorkerListResponse>
                {
                    Data = model,
                    Meta = meta
                };
            }
            catch(Exception ex)
            {
                // The inner exception's message is passed only when one exists, otherwise null.
                return ErrorResponse.GetErrorResponse<MerchantWorkerListResponse>(ex.Message, ex.InnerException?.Message, null);
            }
            
           

        }
    }
}
