/*
 * Web API action filter that turns away requests without a valid token and otherwise publishes the
 * token to later code. OnActionExecuting reads the token from the request. When none is found, it
 * sets the refusal response and stops. Otherwise it stores the token both as the request principal
 * and in the HttpContext items under TokenItem. SecurityHelper.GetToken reads the token back from
 * there.
 */
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Filter
{
    /// <summary>
    /// 需要有效令牌的接口（应用、功能、动作名只作标记）
    /// </summary>
    public class TokenAuthorizeAttribute : ActionFilterAttribute
    {
        public TokenAuthorizeAttribute(string applicationName, string functionName, string actionName)
        {
            ApplicationName = applicationName;
            FunctionName = functionName;
            ActionName = actionName;
        }

        public string ApplicationName { get; }

        public string FunctionName { get; }

        public string ActionName { get; }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var token = TokenPrincipal.FromRequest(actionContext.Request);
            // Setting Response here stops the action from running, so no token is stored for a
            // refused request.
            if (token == null)
            {
                actionContext.Response = TokenPrincipal.Refuse(actionContext.Request);
                return;
            }
            // The token is stored in both places so that code using the Web API principal and code
            // that only sees HttpContext.Current reach the same object.
            actionContext.RequestContext.Principal = token;
            HttpContext.Current.Items[SecurityHelper.TokenItem] = token;
        }
    }

    /// <summary>
    /// 当前请求校验过的令牌
    /// </summary>
    public static class SecurityHelper
    {
        internal const string TokenItem = "TokenAuthorize.Token";

        /// <summary>
        /// Gives null outside an HTTP request, or when the filter did not run or refused the
        /// request.
        /// </summary>
        public static TokenPrincipal GetToken() => HttpContext.Current?.Items[TokenItem] as TokenPrincipal;
    }
}
