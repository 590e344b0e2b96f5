/*
 * Turns the request's login token into the request identity. FromRequest takes the key from the
 * Token header or, failing that, from the JSON body. It then loads the token, the user's name and
 * the user's undeleted merchant. DynamicValidationAttribute puts the result into
 * RequestContext.Principal, or stops the action with an invalid-token reply.
 * TokenFactory.VerifyToken also checks roles and returns its outcome as a TokenVerifyResult.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;

namespace WebApiCommon
{
    /// <summary>
    /// 登录令牌作为请求的身份：用户、用户名与其商户
    /// </summary>
    public class TokenPrincipal : IPrincipal, IToken
    {
        public string Key { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        /// <summary>用户的商户 Id（不是商户为 0）</summary>
        public int MerchantId { get; set; }

        /// <summary>令牌的值（Guid 文本）</summary>
        public string Payload => Key;

        /// <summary>
        /// A new identity is made on each access. It is named after the user, or after the user id
        /// when there is no name.
        /// </summary>
        public IIdentity Identity => new GenericIdentity(UserName ?? UserId.ToString());

        public int GetUserId() => UserId;

        public int GetMerchantId() => MerchantId;

        /// <summary>角色：merchant 为商户</summary>
        public bool IsInRole(string role) => role == "merchant" && MerchantId > 0;

        /// <summary>
        /// 请求带的令牌：请求头 Token，否则请求体的 Token（或 token）；无效时为 null
        /// </summary>
        public static TokenPrincipal FromRequest(HttpRequestMessage request)
        {
            // Only the first value of the Token header is used. A null request skips the header
            // and goes straight to the body.
            string key = request?.Headers.TryGetValues("Token", out var values) == true ? values.FirstOrDefault() : null;
            if (string.IsNullOrEmpty(key))
            {
                var text = RequestBody.Read();
                // The body is parsed only when it starts with "{". Anything else, including JSON
                // with leading whitespace, is treated as empty.
                var body = text.StartsWith("{") ? JObject.Parse(text) : new JObject();
                // "Token" is checked before "token".
                key = (string)(body["Token"] ?? body["token"]);
            }
            var token = string.IsNullOrEmpty(key) ? null : Ioc.Kernel.Get<ITokenRepository>().First(key);
            // A missing token, or one with an empty key, makes the request unauthenticated.
            if (string.IsNullOrEmpty(token?.Key))
            {
                return null;
            }
            var user = Ioc.Kernel.Get<IUserRepository>().First(x => x.UserId == token.UserId);
            // Users with no undeleted merchant get MerchantId 0, so IsInRole("merchant") is false
            // for them.
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.UserId == token.UserId);
            return new TokenPrincipal { Key = token.Key, UserId = token.UserId, UserName = user?.Name, MerchantId = merchant?.Id ?? 0 };
        }

        /// <summary>令牌无效时的返回</summary>
        public static HttpResponseMessage Refuse(HttpRequestMessage request)
        {
            // The refusal is sent with HTTP 200. The invalid-token state is carried only in Meta's
            // error code.
            return request.CreateResponse(HttpStatusCode.OK, new BaseResponse<object> { Meta = new Meta { ErrorCode = ((int)ErrorCode.非法token).ToString(), ErrorMsg = ErrorCode.非法token.GetDescriptionFromEnumValue() } });
        }
    }

    /// <summary>
    /// 校验请求的令牌，并把它作为请求的身份（RequestContext.Principal）
    /// </summary>
    public class DynamicValidationAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var token = TokenPrincipal.FromRequest(actionContext.Request);
            if (token == null)
            {
                // Setting Response makes Web API skip the action and send this reply.
                actionContext.Response = TokenPrincipal.Refuse(actionContext.Request);
                return;
            }
            // Controllers read the caller from this Principal.
            actionContext.RequestContext.Principal = token;
        }
    }

    /// <summary>
    /// 令牌校验（带角色）
    /// </summary>
    public class TokenFactory
    {
        public static TokenFactory Create() => new TokenFactory();

        /// <summary>
        /// 令牌有效且有其中一个角色时 Action 为 SUCCESS
        /// </summary>
        public Task<TokenVerifyResult> VerifyToken(HttpRequestMessage request, string[] roles)
        {
            var token = TokenPrincipal.FromRequest(request);
            if (token == null)
            {
                return Task.FromResult(new TokenVerifyResult { Action = ErrorCode.非法token, Message = ErrorCode.非法token.GetDescriptionFromEnumValue() });
            }
            // An empty roles array always fails here. Because only "merchant" can match, any roles
            // array without it rejects every token.
            if (!roles.Any(token.IsInRole))
            {
                return Task.FromResult(new TokenVerifyResult { Action = ErrorCode.NO_ORDER_ACCESS, Message = "没有权限" });
            }
            // The check runs synchronously, and the Task is already complete when returned.
            return Task.FromResult(new TokenVerifyResult { Action = ErrorCode.Success, Message = ErrorCode.Success.GetDescriptionFromEnumValue(), Token = token });
        }
    }

    /// <summary>
    /// 令牌校验结果
    /// </summary>
    public class TokenVerifyResult
    {
        public ErrorCode Action { get; set; }

        public string Message { get; set; }

        public TokenPrincipal Token { get; set; }
    }
}
