/*
 * Guards controller actions with an account token and lets object-typed parameters read the query
 * string as JSON. QueryStringModelAttribute puts QueryStringModelBinder first among this
 * controller's binder providers, so any action parameter typed object becomes a JObject of the
 * query pairs. RequestAccountToken then takes the first JObject among the action arguments, reads
 * its token field and verifies it, writing any error into a Meta. TokenAction and
 * MerchantTokenAction run the supplied delegate only after that check passes, and otherwise return
 * a response that carries the Meta.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    [QueryStringModel]
    public partial class MerchantWxController : ApiController
    {
        /// <summary>
        /// 验证请求体中的 token（token 或 Token），通过后以商户端账号令牌执行；失败时返回带错误信息的应答
        /// </summary>
        private async Task<T> TokenAction<T>(Func<AccountToken, Task<T>> action) where T : new()
        {
            var meta = new Meta();
            var token = RequestAccountToken(ref meta);
            if (token == null)
            {
                // When the check fails, the delegate is skipped and T is built empty. Its Meta is
                // set through dynamic binding, so T must expose a writable Meta property at
                // runtime.
                dynamic response = new T();
                response.Meta = meta;
                return response;
            }
            return await action(token);
        }

        /// <summary>
        /// 验证 token 并找到账号所属的商户（未删除、已启用），再执行
        /// </summary>
        private Task<Task<BaseResponse<object>>> MerchantTokenAction(Func<AccountToken, DomainModel.Aggregate.Merchant, Task<BaseResponse<object>>> action)
        {
            var meta = new Meta();
            var token = RequestAccountToken(ref meta);
            // The merchant is the enabled, undeleted one whose UserId equals the token's
            // ParentUserId. A failed token skips this lookup and leaves merchant null.
            var merchant = token == null ? null : Ioc.Kernel.Get<IMerchantRepository>().First(x => x.UserId == token.ParentUserId && !x.IsDelete && x.IsEnable);
            // Only a valid token with no matching merchant gets MerchantNotExists here; a failed
            // token keeps the error RequestAccountToken wrote.
            if (token != null && merchant == null)
            {
                meta.ErrorCode = ((int)ErrorCode.MerchantNotExists).ToString();
                meta.ErrorMsg = ErrorCode.MerchantNotExists.GetDescriptionFromEnumValue();
            }
            // The action is started synchronously and its task is wrapped in a completed outer
            // task, so callers must await twice to get the response.
            return Task.FromResult(merchant == null ? Task.FromResult(new BaseResponse<object> { Meta = meta }) : action(token, merchant));
        }

        private AccountToken RequestAccountToken(ref Meta meta)
        {
            // For object-typed parameters this is the JObject built by QueryStringModelBinder, so
            // the token may come from the query string.
            var body = ActionContext.ActionArguments.Values.OfType<JObject>().FirstOrDefault();
            // OrdinalIgnoreCase accepts token, Token or TOKEN alike.
            string token = body?.GetValue("token", StringComparison.OrdinalIgnoreCase)?.ToString();
            if (string.IsNullOrWhiteSpace(token))
            {
                meta.ErrorCode = ((int)ErrorCode.TokenIsNull).ToString();
                meta.ErrorMsg = ErrorCode.TokenIsNull.GetDescriptionFromEnumValue();
                return null;
            }
            // meta is passed by ref so the verifier can write into the same Meta that the caller
            // returns.
            return new Helper().VerifyAccountToken(token, ref meta);
        }
    }

    /// <summary>
    /// [FromUri] 的 dynamic 参数：查询字符串读成 JObject
    /// </summary>
    internal class QueryStringModelAttribute : Attribute, IControllerConfiguration
    {
        public void Initialize(HttpControllerSettings controllerSettings, HttpControllerDescriptor controllerDescriptor)
        {
            // Index 0 puts this provider ahead of the default ones, and only for controllers that
            // carry the attribute.
            controllerSettings.Services.Insert(typeof(ModelBinderProvider), 0, new QueryStringModelBinder());
        }
    }

    internal class QueryStringModelBinder : ModelBinderProvider, IModelBinder
    {
        public override IModelBinder GetBinder(HttpConfiguration configuration, Type modelType)
        {
            // Returning null for every other type lets the next provider bind it.
            return modelType == typeof(object) ? this : null;
        }

        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            var query = new JObject();
            foreach (var pair in actionContext.Request.GetQueryNameValuePairs())
            {
                // A repeated key keeps the last value; for example, ?a=1&a=2 gives a = "2".
                query[pair.Key] = pair.Value;
            }
            bindingContext.Model = query;
            // Always reports success, so an empty query binds an empty JObject rather than null.
            return true;
        }
    }
}
