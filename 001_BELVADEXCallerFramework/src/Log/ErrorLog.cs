/*
 * Appends timestamped text to daily log files. ErrorLog writes to error-yyyyMMdd.log and
 * MonitorLog to monitor-yyyyMMdd.log, both through LogFile.Append. A single lock serializes writes
 * within the process, the folder is created on demand, and an IOException is swallowed.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace BELVADEX.Caller.Framework.Log
{
    /// <summary>
    /// 错误日志（写入文件）
    /// </summary>
    public static class ErrorLog
    {
        public static void Write(string msg)
        {
            Write(msg, null, null);
        }

        public static void Write(string msg, Exception ex)
        {
            Write(msg, ex, null);
        }

        public static void Write(string msg, Exception ex, string extra)
        {
            // The exception goes on the next line through its ToString, so the message and stack
            // trace are kept; with no exception or extra, those parts are simply empty.
            LogFile.Append("error", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {msg} {extra}{Environment.NewLine}{ex}");
        }
    }

    /// <summary>
    /// 监控日志
    /// </summary>
    public static class MonitorLog
    {
        public static void Write(string msg)
        {
            LogFile.Append("monitor", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {msg}");
        }
    }

    /// <summary>
    /// 日志文件
    /// </summary>
    public static class LogFile
    {
        private static readonly object locker = new object();

        /// <summary>日志目录：站点 App_Data/Logs，非站点为程序目录 Logs</summary>
        public static string Folder => HostingEnvironment.IsHosted
            ? HostingEnvironment.MapPath("~/App_Data/Logs")
            : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        public static void Append(string name, string text)
        {
            try
            {
                lock (locker)
                {
                    // Called on every write; it does nothing when the folder already exists.
                    Directory.CreateDirectory(Folder);
                    File.AppendAllText(Path.Combine(Folder, $"{name}-{DateTime.Now:yyyyMMdd}.log"), text + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
