/*
 * Configures Web API at startup: CORS for one configured domain, JSON output, the area-aware
 * controller selector, exception logging, global filters, and routes. Convention routes are tried
 * in the order mapped, after attribute routes, so the most specific template goes first.
 */
using System;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Allows the ConfigService.CorsDomain origin with any request header and any HTTP
            // method.
            config.EnableCors(new EnableCorsAttribute(BELVADEX.Caller.Framework.BasicModels.ConfigService.CorsDomain, "*", "*"));

            // Web API 配置和服务
            config.Formatters.XmlFormatter.SupportedMediaTypes.Clear();

            //默认json返回  视情况为之
            config.Formatters.JsonFormatter.MediaTypeMappings.Add(
                new QueryStringMapping("json", "true", new MediaTypeHeaderValue("application/json")));

            //运用区域路由服务类
            config.Services.Replace(typeof(IHttpControllerSelector), new AreaHttpControllerSelector(GlobalConfiguration.Configuration));
            
            //注册异常服务
            config.Services.Add(typeof(IExceptionLogger), new MyExceptionLogger());
            
            //注册自定义异常
            config.Filters.Add(new MyExceptionFilterAttribute());
            //注册我的 ApiLog 日志记录
            config.Filters.Add(new ApiLogFilterAttribute(BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Worker));
            //注册验签过滤
            config.Filters.Add(new SignCheckFilterAttribute());

            // Web API 路由
            config.MapHttpAttributeRoutes();
            // Must stay before DefaultAreaApi: api/merchant/v1/orders would otherwise match that
            // template as version=merchant, controller=v1, action=orders.
            config.Routes.MapHttpRoute(
               name: "MerchantApi",
               routeTemplate: "api/merchant/{version}/{controller}/{action}/{id}",
               defaults: new { id = RouteParameter.Optional, action = "Index" }
               );

            // With action defaulting to Index, api/v1/orders resolves to version=v1,
            // controller=orders, action=Index.
            config.Routes.MapHttpRoute(
                name: "DefaultAreaApi",
                routeTemplate: "api/{version}/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional, action = "Index" }
                );

            // Fallback with no version segment; since no action default is given, the action is
            // picked by HTTP verb.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
