/*
 * Picks Web API controllers by route version and area instead of by controller name alone, so
 * different versions can reuse class names. On first use it indexes every controller type under
 * the Controllers namespace by the rest of its namespace plus its name without the Controller
 * suffix. SelectController rebuilds the same key from the route and looks it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;

namespace BELVADEX.Caller.WorkerApi
{
    /// <summary>
    /// 区域路由：v1、v2 有同名的控制器，按 {version} 选命名空间；商户接口走 MerchantApi 路由
    /// </summary>
    public class AreaHttpControllerSelector : DefaultHttpControllerSelector
    {
        private const string ControllersNamespace = "BELVADEX.Caller.WorkerApi.Controllers.";
        private readonly Lazy<Dictionary<string, HttpControllerDescriptor>> controllers;

        public AreaHttpControllerSelector(HttpConfiguration configuration) : base(configuration)
        {
            // Lazy, so the scan happens once, on first use. For example,
            // Controllers.Merchant.v1.MerchantOrderController becomes the key
            // Merchant.v1.MerchantOrder, matched ignoring case; two types whose keys differ only
            // by case make ToDictionary throw.
            controllers = new Lazy<Dictionary<string, HttpControllerDescriptor>>(() =>
                configuration.Services.GetHttpControllerTypeResolver()
                    .GetControllerTypes(configuration.Services.GetAssembliesResolver())
                    .Where(t => t.Namespace != null && t.Namespace.StartsWith(ControllersNamespace))
                    .ToDictionary(
                        t => t.Namespace.Substring(ControllersNamespace.Length) + "." + t.Name.Substring(0, t.Name.Length - ControllerSuffix.Length),
                        t => new HttpControllerDescriptor(configuration, t.Name.Substring(0, t.Name.Length - ControllerSuffix.Length), t),
                        StringComparer.OrdinalIgnoreCase));
        }

        public override HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            IHttpRouteData routeData = request.GetRouteData();
            // Attribute-routed requests, and routes without both version and controller, fall back
            // to the default selector.
            if (routeData == null || routeData.GetSubRoutes() != null
                || !routeData.Values.TryGetValue("version", out object version)
                || !routeData.Values.TryGetValue("controller", out object controller))
            {
                return base.SelectController(request);
            }
            // Templates starting with api/merchant/ add the Merchant. prefix, so version v1 and
            // controller MerchantOrder look up Merchant.v1.MerchantOrder; a miss is answered with
            // 404.
            string area = routeData.Route.RouteTemplate.StartsWith("api/merchant/", StringComparison.OrdinalIgnoreCase) ? "Merchant." : "";
            if (controllers.Value.TryGetValue(area + version + "." + controller, out HttpControllerDescriptor descriptor))
            {
                return descriptor;
            }
            throw new HttpResponseException(request.CreateErrorResponse(HttpStatusCode.NotFound, $"No controller '{controller}' in version '{version}'."));
        }

        public override IDictionary<string, HttpControllerDescriptor> GetControllerMapping()
        {
            return controllers.Value;
        }
    }
}
