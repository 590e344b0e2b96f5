/*
 * Thin wrappers that send error, info and monitor messages to the framework logs. Info adds the
 * local time to each line in the info log file.
 */
using System;
using BELVADEX.Caller.Framework.Log;

namespace WebApiCommon
{
    /// <summary>
    /// 日志
    /// </summary>
    public static class LoggerHelper
    {
        public static void Error(string msg, Exception ex)
        {
            ErrorLog.Write(msg, ex);
        }

        public static void Info(string msg)
        {
            LogFile.Append("info", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {msg}");
        }

        public static void Monitor(string msg)
        {
            MonitorLog.Write(msg);
        }
    }
}
