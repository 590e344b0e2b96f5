/*
 * Serves a POST for the recharge list. It does not read its JSON input and always returns a newly
 * constructed RechargeListResponse with a success Meta.
 */
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web.Http;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common;
using DomainModel.Repository;
using BELVADEX.Caller.DI;
using DomainModel.Aggregate;
using DomainModel.Enum;
using System.ComponentModel.DataAnnotations;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.Framework;
using DomainModel.Contract;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// 充值
    /// </summary>
    public class RechargeController : ApiController
    {
        /// <summary>
        /// 获取充值列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public WebApiCommon.BaseResponse<RechargeListResponse> GetRechargeList(JObject obj)
        {
            Meta meta = new Meta();
            RechargeListResponse body = new RechargeListResponse();
            // For an int-backed enum, GetHashCode returns the underlying value. This gives the
            // same code string as the int cast that ProviderController uses.
            meta.ErrorCode = ErrorCode.NO_ERROR.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.NO_ERROR.GetDescriptionFromEnumValue();
            return new BaseResponse<RechargeListResponse>() { Meta = meta, Body = body};

        }
    }
}
