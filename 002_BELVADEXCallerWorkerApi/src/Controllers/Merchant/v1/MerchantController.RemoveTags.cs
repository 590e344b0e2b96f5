/*
 * Handles a DELETE on the "tag" route that removes tags belonging to the caller. It reads a token
 * and a JSON array of IDs from the body, verifies the token, loads the user, then deletes each
 * listed tag that user owns, one at a time. Results are reported through the Meta error code and
 * message, not the HTTP status. An exception raised after the body check is logged and reported as
 * a database failure.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using Swashbuckle.Swagger.Annotations;
using WebApiCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BELVADEX.Caller.Framework.Utils;
namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantController : ApiController
    {
        /// <summary>
        /// 标签删除接口
        /// </summary>
        /// <param name="obj">请求对象</param>
        /// <remarks>通过传入用户唯一身份标识和要删除分组的ID数组来删除分组。请注意JSON字段名的大小写</remarks>
        [Route("tag"), AcceptVerbs("DELETE"), SwaggerResponse(HttpStatusCode.OK, Description = "请求对象示例:{ \"Token\": \"******\", \"IDs\": [\"1\",\"2\"] }"), SwaggerResponseRemoveDefaults]
        public async Task<BaseResponse<object>> RemoveTagIdentityAsync([FromBody]JObject obj)
        {
            BaseResponse<object> response = new BaseResponse<object>();
            // A missing body is rejected before the token or IDs are read.
            if (obj == null)
            {
                response.Meta = new Meta { ErrorCode = ((int)ErrorCode.ParameterValueError).ToString(), ErrorMsg = ((ErrorCode.ParameterValueError)).GetDescriptionFromEnumValue() };
                return response;
            }
            dynamic objd = obj;
            
            // Meta starts as success; each failure path overwrites it, so reaching the end
            // untouched returns success.
            Meta meta = new Meta
            {
                ErrorCode = ((int)ErrorCode.Success).ToString(),
                ErrorMsg = ((ErrorCode.Success)).GetDescriptionFromEnumValue()
            };
            try
            {
            string token = objd.Token?.ToString();
            // IDs is turned back into its JSON text so it can be deserialized as a string list,
            // e.g. ["1","2"].
            string strids = objd.IDs?.ToString();//传入的json格式的数组
            if (string.IsNullOrEmpty(token))
            {
                meta.ErrorCode = ((int)ErrorCode.PleaseLoginFirst).ToString();
                meta.ErrorMsg = (ErrorCode.PleaseLoginFirst).GetDescriptionFromEnumValue();
                response.Meta = meta;
                return response;
            }
            // VerifyToken returns null on failure and has already written the reason into meta
            // through the ref argument.
            var tokenResult2 = new Helper().VerifyToken(token, ref meta);
            if (tokenResult2 == null)
            {
                response.Meta = meta;
                return response;
            }
            #region 验证Ids
            if (string.IsNullOrEmpty(strids))
            {
                meta.ErrorCode = ((int)ErrorCode.ParameterValueError).ToString();
                meta.ErrorMsg = string.Format("{0},必须是数组，如：[\"1\",\"2\"]", "IDs");
                response.Meta = meta;
                return response;
            }
            // A value that is not a JSON array, such as "abc" or 5, makes this throw and ends in
            // the catch as a database failure.
            List<string> ids = JsonConvert.DeserializeObject<List<string>>(strids);
            var user = await Ioc.Kernel.Get<IUserRepository>().All.FirstOrDefaultAsync(a => a.UserId == tokenResult2.UserId);
            #endregion
            // An unknown user or an empty array gives a parameter error.
            if (user != null && ids.Count>0)
            {
                for (int i = 0; i < ids.Count;i++)
                {
                    // A non-numeric ID such as "a" throws here and is also reported as a database
                    // failure.
                    int intId = Convert.ToInt32(ids[i]);
                    var tag = Ioc.Kernel.Get<ITagRepository>().First(a => a.Id == intId && a.OwnerId == user.UserId);
                    // Processing stops at the first ID that is missing or owned by someone else;
                    // for [1,99], Delete was already called for tag 1 when 99 fails.
                    if (tag == null)
                    {
                        meta.ErrorCode = ((int)ErrorCode.ParameterValueError).ToString();
                        meta.ErrorMsg = "无此标签，删除失败！";
                        response.Meta = meta; return response;
                    }
                    Ioc.Kernel.Get<ITagRepository>().Delete(tag);
                }
            }
            else
            {
                meta.ErrorCode = ((int)ErrorCode.ParameterValueError).ToString();
                meta.ErrorMsg = ((ErrorCode.ParameterValueError)).GetDescriptionFromEnumValue();
                response.Meta = meta; return response;
            }
            }
            catch (Exception ex)
            {
                // The catch does not return, so it falls through to the final assignment with the
                // DataBaseFail meta.
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ((int)ErrorCode.DataBaseFail).ToString();
                meta.ErrorMsg = ((ErrorCode.DataBaseFail)).GetDescriptionFromEnumValue();
            }
            response.Meta = meta;
            return response;
        }
    }
}
