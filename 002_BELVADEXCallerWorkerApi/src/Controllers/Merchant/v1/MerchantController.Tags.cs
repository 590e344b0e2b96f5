/*
 * Exposes four POST actions that read, list for audit, delete and add a merchant's tags. Each
 * action pulls Token and its ids out of the JSON body, validates the token through
 * CommonHelper.CheckToken, and only then hands the ids to the shared MerchantInfo instance.
 * Failures are reported through Status and Msg: a failed token check or a failed tag operation
 * copies its own status and message, and any exception becomes ServerError carrying the exception
 * message.
 */
using DomainModel.Aggregate;
using Newtonsoft.Json.Linq;
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Cors;
using WebApiCommon;
using BELVADEX.Caller.Framework.Log;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Framework.Merchant;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.WorkerApi.Models.Tag;
using static BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1.MerchantFactory;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantController : ApiController
    {
        /// <summary>
        /// All four tag actions delegate to this one MerchantInfo, created together with the
        /// controller instance.
        /// </summary>
        private readonly MerchantInfo _merchant = new MerchantInfo();

        /// <summary>
        /// 标签
        /// </summary>
        /// <param name="Token">唯一标识</param>
        /// <param name="MerchantId">商户ID</param>
        /// <returns></returns>
        [HttpPost]

        public async Task<BaseResponse<TagListResponse>> GetMerchantTags(JObject obj)
        {
            var response = new BaseResponse<TagListResponse>();
            try
            {
                // All values are read before the token check. A null body makes this indexer
                // access throw a NullReferenceException, which the catch below turns into
                // ServerError.
                var Token = obj["Token"].ParseToString();
                var MerchantId = obj["MerchantId"].ParseToInt();
                // A non-Success check returns at once with the checker's status and message, so
                // the merchant data is never touched.
                var check = await CommonHelper.CheckToken(Token);
                if (check.Status != StatusCodeEnum.Success)
                {
                    response.Status = check.Status;
                    response.Msg = check.Msg;
                    return response;
                }
                // Data is whatever GetMerchantTag returns for the id. Status and Msg are left as
                // the constructed response set them.
                response.Data = await _merchant.GetMerchantTag(MerchantId);

            }
            catch (Exception exp)
            {
                // Any exception from parsing, the token check or the lookup ends here, and its
                // message is sent back as Msg.
                response.Status = StatusCodeEnum.ServerError;
                response.Msg = exp.Message;

            }
            return response;

        }

        /// <summary>
        /// 审核商户增加标签
        /// </summary>
        /// <param name="Token">唯一标识</param>
        /// <param name="MerchantId">商户ID</param>
        /// <returns></returns>
        [HttpPost]

        public async Task<BaseResponse<TagListResponse>> GetMerchantAuditTags(JObject obj)
        {
            var response = new BaseResponse<TagListResponse>();
            try
            {
                var Token = obj["Token"].ParseToString();
                var MerchantId = obj["MerchantId"].ParseToInt();
                // The token check runs the same way as in GetMerchantTags. Only the MerchantInfo
                // call below differs.
                var check = await CommonHelper.CheckToken(Token);
                if (check.Status != StatusCodeEnum.Success)
                {
                    response.Status = check.Status;
                    response.Msg = check.Msg;
                    return response;
                }

                response.Data = await _merchant.GetMerchantAuditTags(MerchantId);

            }
            catch (Exception exp)
            {
                response.Status = StatusCodeEnum.ServerError;
                response.Msg = exp.Message;

            }
            return response;

        }



        /// <summary>
        /// 删除标签
        /// </summary>
        /// <param name="Token">唯一标识</param>
        /// <param name="MerchantId">商户ID</param>
        /// <param name="TagId">标签ID</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> DelTags(JObject obj)
        {
            var response = new BaseResponse<object>();
            try
            {
                var Token = obj["Token"].ParseToString();
                var MerchantId = obj["MerchantId"].ParseToInt();
                var TagId = obj["TagId"].ParseToInt();
                var check = await CommonHelper.CheckToken(Token);
                if (check.Status != StatusCodeEnum.Success)
                {
                    response.Status = check.Status;
                    response.Msg = check.Msg;
                    return response;
                }
                // DelTags on MerchantInfo takes the tag id first and the merchant id second, the
                // reverse of the request's field order.
                var message = await _merchant.DelTags(TagId,MerchantId);
                
                // Only a failed result is copied into the response. On success Data stays unset
                // and the response is returned as constructed.
                if (message.Status != StatusCodeEnum.Success)
                {
                    response.Status = message.Status;
                    response.Msg = message.Msg;
                    return response;
                }

            }
            catch (Exception exp)
            {
                response.Status = StatusCodeEnum.ServerError;
                response.Msg = exp.Message;

            }
            return response;

        }



        /// <summary>
        /// 批量增加标签
        /// </summary>
        /// <param name="Token">唯一标识</param>
        /// <param name="MerchantId">商户ID</param>
        /// <param name="TagIds">标签ID数组|平台会划分标签类型 只有运营城市运营经理有权限，渠道人 渠道经理 只允许添加建议标签</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> AddTags(JObject obj)
        {
            var response = new BaseResponse<object>();
            try
            {
                var Token = obj["Token"].ParseToString();
                var MerchantId = obj["MerchantId"].ParseToInt();
                // TagIds is read as a single string and passed through unparsed, so splitting it
                // into ids is left to MerchantInfo.AddTags.
                var TagIds = obj["TagIds"].ParseToString();
                var check = await CommonHelper.CheckToken(Token);
                if (check.Status != StatusCodeEnum.Success)
                {
                    response.Status = check.Status;
                    response.Msg = check.Msg;
                    return response;
                }
                // The acting user's ID comes from the token check's data rather than from the
                // request body, and is passed along with the tag string and the merchant id.
                var message = await _merchant.AddTags(TagIds, MerchantId,check.Data.User.ID);

                // As in DelTags, only a failure status and message are forwarded. A successful add
                // returns no data.
                if (message.Status != StatusCodeEnum.Success)
                {
                    response.Status = message.Status;
                    response.Msg = message.Msg;
                    return response;
                }

            }
            catch (Exception exp)
            {
                // The exception message becomes Msg with ServerError, as in the other three
                // actions.
                response.Status = StatusCodeEnum.ServerError;
                response.Msg = exp.Message;

            }
            return response;

        }
    }
}
