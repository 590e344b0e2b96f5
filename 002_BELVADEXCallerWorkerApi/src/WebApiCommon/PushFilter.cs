/*
 * Action filters that log a named order step after the action runs. The log line holds the request
 * path and the error code and message found on the response's Meta. Each subclass only fixes the
 * step name.
 */
using System.Net.Http;
using System.Web.Http.Filters;
using BELVADEX.Caller.Framework.Log;

namespace WebApiCommon.PushFilter
{
    /// <summary>
    /// 订单节点：动作执行后把节点名和结果记入监控日志
    /// </summary>
    public abstract class OrderPushNodeAttribute : ActionFilterAttribute
    {
        private readonly string node;

        protected OrderPushNodeAttribute(string node)
        {
            this.node = node;
        }

        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            // When there is no response, or its content is not ObjectContent, meta ends up null
            // and the log line shows empty result fields.
            var meta = ((context.Response?.Content as ObjectContent)?.Value as dynamic)?.Meta as Meta;
            MonitorLog.Write($"订单节点【{node}】{context.Request.RequestUri.AbsolutePath} 结果:{meta?.ErrorCode} {meta?.ErrorMsg}");
        }
    }

    /// <summary>接单节点</summary>
    public class AcceptOrderPushNodeAttribute : OrderPushNodeAttribute
    {
        public AcceptOrderPushNodeAttribute() : base("接单") { }
    }

    /// <summary>完工节点</summary>
    public class FinishOrderPushNodeAttribute : OrderPushNodeAttribute
    {
        public FinishOrderPushNodeAttribute() : base("完工") { }
    }

    /// <summary>改价节点</summary>
    public class ChangePricePushNodeAttribute : OrderPushNodeAttribute
    {
        public ChangePricePushNodeAttribute() : base("改价") { }
    }
}
