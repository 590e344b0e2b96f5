/*
 * Two POST endpoints let a merchant account read its own technicians: one returns a page of them,
 * the other returns a single one by id. Both take the same path: reject a null body, read fields
 * from the JSON by dynamic access, verify the token, find the non-deleted merchant owned by the
 * token's user, then query that merchant's non-deleted workers with their pictures and services
 * loaded eagerly. Outcomes are reported in the Meta error code and message. Any exception is
 * logged and reported as InvalidData.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using Swashbuckle.Swagger.Annotations;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Exceptions;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户端控制器
    /// </summary>
    public partial class MerchantController : ApiController
    {
        #region 服务于商户的技师相关

        /// <summary>
        /// （服务于商户的）获取技师列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [SwaggerOperation(Tags = new[] { "(服务于商户的)技师模块接口Api" })]
        [SwaggerResponse(HttpStatusCode.OK, Description = "(服务于商户的)获取技师列表接口Api", Type = typeof(BaseResponse<object>))]
        [HttpPost]
        [Route("api/merchant/v1/worker/list")]
        public async Task<BaseResponse<MerchantWorkerListResponse>> GetWorkerList([FromBody]JObject obj)
        {
            // The response is created first so that each early exit can return it with only Meta
            // set and Body left unset.
            var response = new BaseResponse<MerchantWorkerListResponse>();
            if (obj == null)
            {
                // A null body returns before the try block, so nothing is logged for it.
                response.Meta = new Meta { ErrorCode = ((int)ErrorCode.ERR_PARAMETER).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ERR_PARAMETER) };
                return response;
            }

            // Dynamic access on a JObject yields null for an absent property, so the ?.ToString()
            // calls below give null rather than throwing.
            dynamic json = obj;
            // Meta starts as Success. Every failing check and the catch overwrite its code and
            // message, so Success reaches the client only when nothing changed it.
            var meta = new Meta { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };

            try
            {
                // Reading each value as a string means a number or a numeric string both work, for
                // example "PageIndex": 2 or "PageIndex": "2".
                string strToken = json.Token?.ToString();
                string strPageIndex = json.PageIndex?.ToString();
                string strPageSize = json.PageSize?.ToString();
                if (string.IsNullOrWhiteSpace(strToken))
                {
                    //Token为空
                    meta.ErrorCode = ((int)ErrorCode.EmptyToken).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.EmptyToken);
                    response.Meta = meta;
                    return response;
                }

                //校验Token
                var token = new Helper().VerifyToken(strToken, ref meta);
                // VerifyToken signals failure by returning null after filling meta through ref, so
                // meta is returned exactly as it was set.
                if (token == null)
                {
                    response.Meta = meta;
                    return response;
                }

                // A missing or non-numeric index becomes page 1.
                if (string.IsNullOrEmpty(strPageIndex) || !int.TryParse(strPageIndex, out var pageIndex))
                {
                    pageIndex = 1;
                }

                if (string.IsNullOrEmpty(strPageSize) || !int.TryParse(strPageSize, out var pageSize))
                {
                    // A missing or non-numeric size becomes 100 rows per page.
                    pageSize = 100;
                }

                var resResponse = new MerchantWorkerListResponse();

                // The merchant is found through the user id carried in the token, so a caller can
                // only list workers of the merchant its own account owns.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.AccountNoFoundMerchant).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.AccountNoFoundMerchant);
                    response.Meta = meta;
                    return response;
                }

                // LINQ to Entities needs an ordering before Skip, and newest-first by CreateTime
                // keeps pages stable. For example, pageIndex 3 with pageSize 20 skips 40 rows and
                // returns rows 41 to 60.
                var db = await Ioc.Kernel.Get<IWorkerRepository>().All
                    .Include(x => x.HeadPortrait)
                    .Include(x => x.Services)
                    .Include(x => x.LifePictures)
                    .Include(x => x.WorkPictures)
                    .Include(x => x.IdentityCardPicture)
                    .Where(x => !x.IsDelete && x.MerchantId == merchant.Id)
                    .OrderByDescending(x => x.CreateTime)
                    .Skip((pageIndex - 1) * pageSize)
                    .Take(pageSize)
                    .ToListAsync();
                // An empty page adds no workers but still returns a body and the Success code.
                if (db != null && db.Any())
                {
                    foreach (var r in db)
                    {
                        resResponse.Workers.Add(new MerchantWorkerInfo(r));
                    }
                }

                // Body is assigned only after the whole page is built, so a failure partway
                // through leaves it unset.
                response.Body = resResponse;
            }
            catch (Exception ex)
            {
                // The exception is logged with its message, and the client sees only the
                // InvalidData code and its description.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ((int)ErrorCode.InvalidData).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.InvalidData);
            }

            // This is the shared exit for both success and the catch, and it attaches whatever
            // meta now holds.
            response.Meta = meta;
            return response;
        }

        /// <summary>
        /// 商户端：获取技师详情Api
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [SwaggerOperation(Tags = new[] { "(服务于商户的)技师模块接口Api" })]
        [SwaggerResponse(HttpStatusCode.OK, Description = "(服务于商户的)获取技师详情接口Api", Type = typeof(BaseResponse<MerchantWorkerInfo>))]
        [HttpPost]
        [Route("api/merchant/v1/worker/{id}")]
        public async Task<BaseResponse<MerchantWorkerInfo>> Get([FromBody]JObject obj)
        {
            // The single-worker endpoint follows the same steps as the list endpoint, but it
            // filters by id instead of paging.
            var response = new BaseResponse<MerchantWorkerInfo>();
            if (obj == null)
            {
                response.Meta = new Meta { ErrorCode = ((int)ErrorCode.ERR_PARAMETER).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ERR_PARAMETER) };
                return response;
            }

            dynamic json = obj;
            var meta = new Meta { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };

            try
            {
                string strToken = json.Token?.ToString();
                // The id is taken from the JSON body. The {id} route segment is not bound to any
                // parameter, so it has no effect on the lookup.
                string strId = json.Id?.ToString();

                int id;
                // The id must parse as a positive integer, so "0", "-3" or "abc" give
                // ERR_PARAMETER. This check runs before the token check, so a bad id is reported
                // even when the token is missing.
                if (string.IsNullOrEmpty(strId) || !int.TryParse(strId, out id) || id <= 0)
                {
                    meta.ErrorCode = ((int)ErrorCode.ERR_PARAMETER).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ERR_PARAMETER);
                    response.Meta = meta;
                    return response;
                }

                if (string.IsNullOrWhiteSpace(strToken))
                {
                    //Token为空
                    meta.ErrorCode = ((int)ErrorCode.EmptyToken).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.EmptyToken);
                    response.Meta = meta;
                    return response;
                }

                //校验Token
                var token = new Helper().VerifyToken(strToken, ref meta);
                // On a failed verification, meta already holds the code that VerifyToken set.
                if (token == null)
                {
                    response.Meta = meta;
                    return response;
                }

                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.AccountNoFoundMerchant).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.AccountNoFoundMerchant);
                    response.Meta = meta;
                    return response;
                }

                // The filter also matches on MerchantId. A worker that belongs to another merchant
                // is therefore reported the same way as one that does not exist.
                var db = await Ioc.Kernel.Get<IWorkerRepository>().All
                    .Include(x => x.HeadPortrait)
                    .Include(x => x.Services)
                    .Include(x => x.LifePictures)
                    .Include(x => x.WorkPictures)
                    .Include(x => x.IdentityCardPicture)
                    .FirstOrDefaultAsync(x => !x.IsDelete && x.MerchantId == merchant.Id && x.Id == id);
                if (db == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.WorkeridErr).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WorkeridErr);
                    response.Meta = meta;
                    return response;
                }

                // Body is set only when a matching worker was found.
                response.Body = new MerchantWorkerInfo(db);

            }
            catch (Exception ex)
            {
                // A failed query is logged and reported as InvalidData, with Body left unset.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ((int)ErrorCode.InvalidData).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.InvalidData);
            }

            response.Meta = meta;
            return response;
        }

        #endregion
    }
}
