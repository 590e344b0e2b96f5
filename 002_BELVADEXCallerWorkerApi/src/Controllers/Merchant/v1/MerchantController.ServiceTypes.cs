/*
 * Returns the service type ids of the merchant tied to a verified token, or of one of that
 * merchant's workers when a WorkerId is given. The request JObject is read dynamically for Token
 * and WorkerId. The token is verified, then the merchant is loaded with its services, then the
 * worker if one was asked for. Each failure writes an error code and message into Meta and returns
 * without a Body. Exceptions are logged and reported as a generic error.
 */
using System.Web.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using WebApiCommon;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using DomainModel.Aggregate;
using System.Collections.Generic;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using Ninject;
using DomainModel.Repository;
using BELVADEX.Caller.DI;
using DomainModel.Enum;
using System.Data.Entity;
using System.Linq;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户相关功能API
    /// </summary>
    public partial class MerchantController : ApiController
    {
        /// <summary>
        /// 获取商户或工人的服务类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<BaseResponse<NewServiceInfo>> Post(JObject obj)
        {
            BaseResponse<NewServiceInfo> response = new BaseResponse<NewServiceInfo>();
            if (obj == null)
            {
                // The error code is the enum's numeric value, taken through GetHashCode and sent
                // as a string.
                response.Meta = new Meta { ErrorCode = ErrorCode.ParametersMiss.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParametersMiss) };
                return response;
            }

            // Dynamic access lets credential.Token read JObject properties by name. A missing
            // property comes back null, so the reads below use ?.ToString().
            dynamic credential = obj;
            // Meta starts as success and is overwritten by any failure branch. The same object is
            // returned on every later path.
            Meta meta = new Meta() { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };

            try
            {
                string token = credential.Token?.ToString();
                string workerId = credential.WorkerId?.ToString();

                if (string.IsNullOrEmpty(token))
                {
                    meta.ErrorCode = ErrorCode.TokenMissed.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenMissed);
                    response.Meta = meta;
                    return response;
                }

                // Meta is passed by ref so the verifier can write into it. On a null result, that
                // meta is returned unchanged.
                IToken v = new Helper().VerifyToken(token, ref meta);
                if (v == null)
                {
                    response.Meta = meta;
                    return response;
                }
                // Include loads Services eagerly so they can be filtered in memory below. Deleted
                // merchants are skipped, and the first match on the token's UserId is used.
                DomainModel.Aggregate.Merchant merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.Services)
                    .FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == v.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.NoAuthentication.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NoAuthentication);
                    response.Meta = meta;
                    return response;
                }

                List<int> ints = new List<int>();
                // A missing or empty WorkerId selects the merchant's own non-deleted services.
                if (string.IsNullOrEmpty(workerId))
                {
                    ints = merchant.Services.Where(x => !x.IsDelete).Select(x => x.ServiceTypeId).ToList();
                }
                else
                {
                    // For example, "12" parses to 12, while "abc" fails and returns ParametersMiss
                    // with a custom message.
                    if (int.TryParse(workerId, out int id))
                    {
                        // The MerchantId condition limits the lookup to workers of the token's
                        // merchant. Any other id, or a deleted worker, gives WorkerNotExists.
                        Worker worker = Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.Services)
                            .FirstOrDefault(x => !x.IsDelete && x.MerchantId == merchant.Id && x.Id == id);
                        if (worker == null)
                        {
                            meta.ErrorCode = ErrorCode.WorkerNotExists.GetHashCode().ToString();
                            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WorkerNotExists);
                            response.Meta = meta;
                            return response;
                        }

                        ints = worker.Services.Where(x => !x.IsDelete).Select(x => x.ServiceTypeId).ToList();
                    }
                    else
                    {
                        meta.ErrorCode = ErrorCode.ParametersMiss.GetHashCode().ToString();
                        meta.ErrorMsg = "工人Id必须为数字";
                        response.Meta = meta;
                        return response;
                    }
                }
                // If no service is left after filtering, the list is empty.
                response.Body = new NewServiceInfo(ints);
            }
            catch (Exception e)
            {
                // Body is not set on this path, so the caller receives only the EXCEPTION meta.
                LoggerHelper.Error(e.Message, e);
                meta.ErrorCode = ErrorCode.EXCEPTION.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.EXCEPTION);
            }

            // On success, meta is still the initial success value.
            response.Meta = meta;
            return response;
        }
    }
}
