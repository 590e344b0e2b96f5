/*
 * Exposes three POST endpoints that return an account balance, account transaction details and a
 * bill for a month. Each action passes the raw JSON body, as a dynamic object, to one shared
 * static AccountService together with a fresh Meta passed by reference. It then wraps the Meta and
 * the returned body into a BaseResponse. The controller does no validation of its own, so any
 * parameter checks and error codes come from the service through Meta.
 */
using System.Web.Http;
using DomainModel.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// 账户相关
    /// </summary>
    public class AccountController : ApiController
    {
        /// <summary>
        /// Static, so one service instance is shared by every request and every controller
        /// instance.
        /// </summary>
        private static readonly AccountService MyService = new AccountService();

        #region 获取账户余额
        /// <summary>
        /// 获取账户余额
        /// </summary>
        [HttpPost]
        public BaseResponse<AccountInfoResponse> GetAccountInfo(JObject obj)
        {
            dynamic request = obj;
            Meta meta = new Meta();
            // Meta goes by ref so the service can set an error code and message next to the body
            // it returns.
            AccountInfoResponse response = MyService.GetAccountInfo(request, ref meta);
            var result = new BaseResponse<AccountInfoResponse>()
            {
                Meta = meta,
                Body = response
            };

            return result;
        }
        #endregion

        #region 获取账户流水明细
        /// <summary>
        /// 获取账户流水明细
        /// </summary>
        [HttpPost]
        public BaseResponse<AccountDetailResponse> GetAccountDetails(JObject obj)
        {
            dynamic request = obj;
            Meta meta = new Meta();
            AccountDetailResponse response = MyService.GetAccountDetails(request, ref meta);
            var result = new BaseResponse<AccountDetailResponse>()
            {
                Meta = meta,
                Body = response
            };
            return result;
        }
        #endregion

        #region 账单列表
        /// <summary>
        /// 按月份账单接口
        /// </summary>
        [HttpPost]
        public BaseResponse<AccountDetailResponse> GetMonthBill(JObject obj)
        {
            dynamic request = obj;
            Meta meta = new Meta();
            // Returns the same AccountDetailResponse shape as GetAccountDetails, but fills it from
            // the service's by-month query.
            AccountDetailResponse response = MyService.GetAccountDetailsByMonth(request, ref meta);
            var result = new BaseResponse<AccountDetailResponse>()
            {
                Meta = meta,
                Body = response
            };
            return result;
        }
        #endregion
    }
}
