using System.Web;

namespace WebApiCommon
{
    /// <summary>
    /// 请求头
    /// </summary>
    public static class HeaderHelper
    {
        public static string GetHeaderValue(HttpContext context, string name)
        {
            return context?.Request.Headers[name];
        }
    }
}
