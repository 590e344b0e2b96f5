/*
 * Three Web API action filters work with a Token property taken from the first JObject action
 * argument and checked with Helper.VerifyToken. BaseAuthenticationFilterAttribute only tags the
 * request: a verified token goes into Request.Properties["Token"], and the action runs either way.
 * AuthorizationAttribute stops the action when the token is missing or fails verification.
 * MetaValueFilterAttribute runs after the action and gives any Meta with an empty ErrorCode the
 * Success code and text, so actions may leave success unset.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using DomainModel.Enum;
using Newtonsoft.Json.Linq;

namespace WebApiCommon
{
    /// <summary>
    /// 身份识别：请求体中的 Token 有效时，把令牌放入请求属性 "Token"
    /// </summary>
    public class BaseAuthenticationFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            string token = RequestToken(actionContext);
            var meta = new Meta();
            // Here meta only fills VerifyToken's ref parameter; nothing reads it afterwards.
            var found = string.IsNullOrEmpty(token) ? null : new Helper().VerifyToken(token, ref meta);
            if (found != null)
            {
                actionContext.Request.Properties["Token"] = found;
            }
        }

        internal static string RequestToken(HttpActionContext actionContext)
        {
            // Only the first JObject argument is searched. A body bound to a typed model, or a
            // JObject without Token, yields null.
            return actionContext.ActionArguments.Values.OfType<JObject>().FirstOrDefault()?["Token"]?.ToString();
        }
    }

    /// <summary>
    /// 授权：请求体中必须有有效的 Token，否则直接返回登录信息验证失败
    /// </summary>
    public class AuthorizationAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            string token = BaseAuthenticationFilterAttribute.RequestToken(actionContext);
            var meta = new Meta { ErrorCode = ((int)ErrorCode.登陆信息验证失败_非法操作).ToString(), ErrorMsg = ErrorCode.登陆信息验证失败_非法操作.GetDescriptionFromEnumValue() };
            if (string.IsNullOrEmpty(token) || new Helper().VerifyToken(token, ref meta) == null)
            {
                // Setting Response skips the action. The failure is sent with HTTP 200, and the
                // error is only in Meta.
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.OK, new BaseResponse<object> { Meta = meta });
            }
        }
    }

    /// <summary>
    /// 返回状态补全：没有设置返回码的 Meta 按成功返回
    /// </summary>
    public class MetaValueFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            object value = (context.Response?.Content as ObjectContent)?.Value;
            // Meta is found by reflection on a property named Meta, so any response model with one
            // is filled. Responses that are not ObjectContent are left alone.
            var meta = value?.GetType().GetProperty("Meta")?.GetValue(value) as Meta;
            if (meta != null && string.IsNullOrEmpty(meta.ErrorCode))
            {
                meta.ErrorCode = ((int)ErrorCode.Success).ToString();
                meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            }
        }
    }
}
