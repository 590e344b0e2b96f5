/*
 * Application lifecycle hooks. Start-up sets up Web API routes and filters, points Hangfire at the
 * CallerEntities connection and starts the background jobs, and shutdown stops them. Any unhandled
 * error is logged together with the request and answered with a fixed JSON error.
 */
using Hangfire;
using System;
using System.Web;
using System.Web.Http;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Log;

namespace BELVADEX.Caller.WorkerApi
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            System.Web.Http.GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(System.Web.Mvc.GlobalFilters.Filters);
            
            //注册Hangfire 使用的数据库连接，连接名为"CallerEntities"
            Hangfire.GlobalConfiguration.Configuration.UseSqlServerStorage("CallerEntities");
            //开启后台定时任务
            HangfireBackgroundJobManager.Instance.Start();
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            //先关闭后台定时任务
            HangfireBackgroundJobManager.Instance.Stop();
        }


        protected void Application_Error(object sender, EventArgs e)
        {
            Exception exception = Server.GetLastError();

            string bodyData = string.Empty;
             
            // The request body is rewound to its start, so the full payload is logged even if it
            // was read before the error.
            using (var stream = new System.IO.StreamReader(HttpContext.Current.Request.InputStream))
            {
                stream.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                bodyData = stream.ReadToEnd();
            }
            //记录日志到文件、记录到数据库
            ErrorLog.Write(exception.Message, exception, "【Header:" + Newtonsoft.Json.JsonConvert.SerializeObject(HttpContext.Current.Request.Headers) + "】【ReqData:" + bodyData + "】");
            // Clearing the error stops ASP.NET from rendering its own error page, which leaves the
            // JSON below as the whole response, sent with status 500.
            HttpContext.Current.ClearError();

            //输出自定义错误Json
            string respJson = @"{ ""Meta"": { ""ErrorCode"": ""1001"",""ErrorMsg"": ""系统错误"" } }";

            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.StatusCode = (int)System.Net.HttpStatusCode.InternalServerError;
            HttpContext.Current.Response.Write(respJson);
        }

    }
}
