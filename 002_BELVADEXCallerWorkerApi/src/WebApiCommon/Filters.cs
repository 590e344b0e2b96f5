/*
 * Shared Web API plumbing: it logs unhandled exceptions, turns exceptions into JSON error
 * responses, logs each call with its timing, and can check a signature on the request body. The
 * exception logger and the sign check read the raw body through RequestBody.Read, which rewinds
 * the System.Web input stream after parameter binding has consumed it. ApiLogFilterAttribute
 * passes a Stopwatch between its two callbacks through a request property, so a duration appears
 * only if OnActionExecuting ran first.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Filters;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Exceptions;
using BELVADEX.Caller.Framework.Log;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Enum;
using Newtonsoft.Json;

namespace WebApiCommon
{
    /// <summary>
    /// 记录 Web API 未处理的异常
    /// </summary>
    public class MyExceptionLogger : ExceptionLogger
    {
        public override void Log(ExceptionLoggerContext context)
        {
            ErrorLog.Write(context.Exception.Message, context.Exception, "【Url:" + context.Request?.RequestUri + "】【ReqData:" + RequestBody.Read() + "】");
        }
    }

    /// <summary>
    /// 异常时返回 Json 错误信息
    /// </summary>
    public class MyExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext context)
        {
            var meta = new Meta { ErrorCode = ((int)ErrorCode.SystemError).ToString(), ErrorMsg = ErrorCode.SystemError.GetDescriptionFromEnumValue() };
            // Only a NormalException message reaches the client. Any other exception keeps the
            // generic SystemError text.
            if (context.Exception is NormalException)
            {
                meta.ErrorMsg = context.Exception.Message;
            }
            // Unlike the token and sign filters, which reply with HTTP 200, this path uses status
            // 500.
            context.Response = context.Request.CreateResponse(HttpStatusCode.InternalServerError, new BaseResponse<object> { Meta = meta });
        }
    }

    /// <summary>
    /// 接口调用日志
    /// </summary>
    public class ApiLogFilterAttribute : ActionFilterAttribute
    {
        private const string StopwatchKey = "ApiLog.Stopwatch";
        private readonly UserTypeEnum userType;

        public ApiLogFilterAttribute(UserTypeEnum userType)
        {
            this.userType = userType;
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            actionContext.Request.Properties[StopwatchKey] = Stopwatch.StartNew();
        }

        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            // If the stopwatch is missing, the elapsed field is left empty instead of throwing.
            var stopwatch = context.Request.Properties.TryGetValue(StopwatchKey, out object value) ? (Stopwatch)value : null;
            // Only ObjectContent bodies are serialized; any other content logs an empty Resp.
            string response = (context.Response?.Content as ObjectContent)?.Value is object body ? JsonConvert.SerializeObject(body) : null;
            LogFile.Append("api", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{userType}] {context.Request.Method} {context.Request.RequestUri} "
                + $"{stopwatch?.ElapsedMilliseconds}ms 【Args:{JsonConvert.SerializeObject(context.ActionContext.ActionArguments)}】【Resp:{response}】");
        }
    }

    /// <summary>
    /// 验签：配置了 SignSecret 时，请求头 Sign 须等于 MD5(SignSecret + 请求体)（32 位小写）；未配置时不验签
    /// </summary>
    public class SignCheckFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            string secret = System.Configuration.ConfigurationManager.AppSettings["SignSecret"];
            // With no SignSecret configured, every request passes without a check.
            if (string.IsNullOrEmpty(secret))
            {
                return;
            }
            string sign = actionContext.Request.Headers.TryGetValues("Sign", out var values) ? values.FirstOrDefault() : null;
            // The expected sign is the MD5 of the secret directly followed by the raw body text.
            // The comparison ignores case, and a missing Sign header is compared as null.
            if (!string.Equals(sign, Utility.MD5Encrypt(secret + RequestBody.Read()), StringComparison.OrdinalIgnoreCase))
            {
                var meta = new Meta { ErrorCode = ((int)ErrorCode.IllegalRequest).ToString(), ErrorMsg = ErrorCode.IllegalRequest.GetDescriptionFromEnumValue() };
                // The rejection carries the IllegalRequest code in Meta, and setting Response
                // skips the action.
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.OK, new BaseResponse<object> { Meta = meta });
            }
        }
    }

    /// <summary>
    /// Depends on HttpContext.Current, so it only sees a body under System.Web hosting. An absent
    /// or unseekable stream gives an empty string.
    /// </summary>
    internal static class RequestBody
    {
        /// <summary>
        /// 读取请求体（参数绑定已读过，先回到开头）
        /// </summary>
        public static string Read()
        {
            var stream = HttpContext.Current?.Request.InputStream;
            if (stream == null || !stream.CanSeek)
            {
                return string.Empty;
            }
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            // Disposing a StreamReader also closes its stream, so this reader is left open.
            var text = new System.IO.StreamReader(stream).ReadToEnd();
            // Rewinding again leaves the stream at the start for any later reader.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return text;
        }
    }
}
