/*
 * Returns the logged-in merchant's verified workers who offer a given service type, optionally
 * paged. The JSON body is read through dynamic, the token is checked by Helper, and the merchant
 * is found from the token's user id. Workers are then loaded from the repository and filtered in
 * memory. Each failed check returns early with an error Meta and no Body. The success and
 * exception paths both reach the shared Meta assignment at the end.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Hangfire.Server;
using Ninject;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using WebApiCommon;
using Newtonsoft.Json.Linq;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        public async Task<BaseResponse<MerchantWorkerListResponse>> PostServiceTypeWorkers(JObject obj)
        {
            var rsp = new BaseResponse<MerchantWorkerListResponse>();
            if (obj == null)
            {
                // The error code is the enum value's GetHashCode turned to text, and the message
                // is the enum's description.
                rsp.Meta = new Meta { ErrorCode = ErrorCode.ParameterBodyIsNotFound.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParameterBodyIsNotFound) };
                return rsp;
            }
            dynamic dynObj = obj;
            // tmpMeta starts as success, and each check below overwrites it. It is passed by ref
            // to VerifyToken, which can set its error before returning null.
            var tmpMeta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {
                // The ?. turns a missing property into null instead of throwing, so the empty
                // checks below catch an absent field.
                string token = dynObj.Token?.ToString();
                string serviceTypeId = dynObj.ServiceTypeId?.ToString();
                string isEnablePaging = dynObj.IsEnablePaging?.ToString();
                string tmpPageIndex = dynObj.PageIndex?.ToString();
                string tmpPagesize = dynObj.PageSize?.ToString();
                if (string.IsNullOrWhiteSpace(token))
                {
                    tmpMeta.ErrorCode = ErrorCode.NotLoggedIn.GetHashCode().ToString();
                    tmpMeta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NotLoggedIn);
                    rsp.Meta = tmpMeta;
                    return rsp;
                }
                var helper = new Helper();
                var tokenInfo = helper.VerifyToken(token, ref tmpMeta);
                if (tokenInfo == null)
                {
                    rsp.Meta = tmpMeta;
                    return rsp;
                }
                // A missing ServiceTypeId and a non-numeric one both use the
                // ParameterBodyIsNotFound code, each with its own message.
                if (string.IsNullOrWhiteSpace(serviceTypeId))
                {
                    tmpMeta.ErrorCode = ErrorCode.ParameterBodyIsNotFound.GetHashCode().ToString();
                    tmpMeta.ErrorMsg = string.Format("{0}不能为空", "ServiceTypeId");
                    rsp.Meta = tmpMeta;
                    return rsp;
                }
                int tmpserviceTypeId;
                if (!int.TryParse(serviceTypeId, out tmpserviceTypeId))
                {
                    tmpMeta.ErrorCode = ErrorCode.ParameterBodyIsNotFound.GetHashCode().ToString();
                    tmpMeta.ErrorMsg = string.Format("{0}:{1},必须为数字", "ServiceTypeId", serviceTypeId);
                    rsp.Meta = tmpMeta;
                    return rsp;
                }

                // IsNullOrEmpty is used here, so a whitespace-only value passes this check.
                if (string.IsNullOrEmpty(isEnablePaging))
                {
                    tmpMeta.ErrorCode = ErrorCode.ParameterBodyIsNotFound.GetHashCode().ToString();
                    tmpMeta.ErrorMsg = string.Format("{0}不能为空", "IsEnablePaging");
                    rsp.Meta = tmpMeta;
                    return rsp;
                }

                // Only the exact string "1" turns paging on; "true", "0" or " " all turn it off.
                var tmpisEnablePaging = isEnablePaging == "1";

                var result = new MerchantWorkerListResponse();
                // Deleted merchants are excluded, so a token for such a user yields UserNotExist.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == tokenInfo.UserId);
                if (merchant == null)
                {
                    tmpMeta.ErrorCode = ErrorCode.UserNotExist.GetHashCode().ToString();
                    tmpMeta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UserNotExist);
                    rsp.Meta = tmpMeta;
                    return rsp;
                }

                // Services and pictures are loaded eagerly along with the workers, newest first,
                // so MerchantWorkerInfo can read them from the loaded entities.
                var workerList = await Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.HeadPortrait).Include(x => x.Services)
                    .Include(x => x.LifePictures).Include(x => x.WorkPictures).Include(x => x.IdentityCardPicture)
                    .Where(x => !x.IsDelete && x.MerchantId == merchant.Id && x.Status == WorkerStatus.Verified).OrderByDescending(x => x.CreateTime).ToListAsync();

                // The service-type filter runs in memory, so every verified worker of the merchant
                // is fetched before filtering.
                var filterworkerList = workerList.Where(x => x.Services.Any(y => y.ServiceTypeId == tmpserviceTypeId)).ToList();

                
                if (tmpisEnablePaging)
                {
                    
                    // A missing or unparsable PageIndex falls back to 1, and a bad PageSize falls
                    // back to 10.
                    if (string.IsNullOrEmpty(tmpPageIndex) || !int.TryParse(tmpPageIndex, out var pageindex))
                    {
                        pageindex = 1;
                    }

                    if (string.IsNullOrEmpty(tmpPagesize) || !int.TryParse(tmpPagesize, out var pagesize))
                    {
                        pagesize = 10;
                    }
                    // With pageindex 3 and pagesize 10, this skips 20 workers and takes workers 21
                    // to 30. A page past the end gives an empty list. With pageindex 0 the skip
                    // count is negative, which Skip treats as zero.
                    filterworkerList = filterworkerList.Skip((pageindex-1) * pagesize).Take(pagesize).ToList();
                }

                if (filterworkerList != null && filterworkerList.Any())
                {
                    foreach (var worker in filterworkerList)
                    {
                        result.Workers.Add(new MerchantWorkerInfo(worker));
                    }
                }
                // Body is set only on this success path.
                rsp.Body = result;
            }
            catch (Exception ex)
            {
                // After an exception, Body stays unset and Meta is changed to ServerError.
                LoggerHelper.Error(ex.Message, ex);
                tmpMeta.ErrorCode = ErrorCode.ServerError.GetHashCode().ToString();
                tmpMeta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ServerError);
            }
            rsp.Meta = tmpMeta;
            return rsp;
        }
    }
}
