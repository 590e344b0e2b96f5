using System.Web;

namespace WebApiCommon
{
    /// <summary>
    /// 请求头
    /// </summary>
    public static class HeaderHelper
    {
        /// <summary>
        /// 取请求头；FastCGI 转发时请求头名中的 _ 会变成 -，两种写法都查
        /// </summary>
        public static string GetHeaderValue(HttpContext context, string name)
        {
            return context?.Request.Headers[name] ?? context?.Request.Headers[name.Replace('_', '-')];
        }
    }
}
