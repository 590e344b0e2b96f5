// Stand-in for ASP.NET MVC 5's System.Web.Mvc.RouteAttribute: the MVC here is Mono's MVC 3, which lacks it.
// Like the original on a Web API controller, it only marks the action and changes no routing.
namespace System.Web.Mvc
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(string template)
        {
            Template = template;
        }

        public string Template { get; }
    }
}
