/*
 * Serves account queries over POST: each action takes the raw JSON body, passes it to one shared
 * AccountService with a fresh Meta, and wraps the returned result and that Meta in a BaseResponse
 * envelope.
 */
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    public class AccountController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Static, so one AccountService instance is shared by every request for the life of the
        /// application.
        /// </summary>
        private static readonly AccountService MyService = new AccountService();

        /// <summary>
        /// 获取账户信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<AccountInfoResponse> GetAccountInfo(JObject obj)
        {
            // Typing the JObject as dynamic defers the choice of service overload to runtime,
            // based on the argument's actual type.
            dynamic data = obj;
            var meta = new Meta();
            // Meta goes by ref so the service can set its error code and message or replace it;
            // the controller reads it only after the call.
            AccountInfoResponse resultResponse = MyService.GetAccountInfo(data, ref meta);
            var rtResult = new BaseResponse<AccountInfoResponse>();
            rtResult.Meta = meta;
            rtResult.Body = resultResponse;
            return rtResult;
        }

        /// <summary>
        /// 获取账户详情
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<AccountDetailResponse> GetAccountDetails(JObject obj)
        {
            dynamic data = obj;
            var meta = new Meta();
            AccountDetailResponse resultResponse = MyService.GetAccountDetails(data, ref meta);
            var rtResult = new BaseResponse<AccountDetailResponse>();
            rtResult.Meta = meta;
            rtResult.Body = resultResponse;
            return rtResult;
        }

        /// <summary>
        /// 获取月账单列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<AccountDetailResponse> GetMonthBill(JObject obj)
        {
            dynamic data = obj;
            var meta = new Meta();
            // Monthly bills come from the by-month service method but reuse the details response
            // type.
            AccountDetailResponse resultResponse = MyService.GetAccountDetailsByMonth(data, ref meta);
            var rtResult = new BaseResponse<AccountDetailResponse>();
            rtResult.Meta = meta;
            rtResult.Body = resultResponse;
            return rtResult;
        }
    }
}
