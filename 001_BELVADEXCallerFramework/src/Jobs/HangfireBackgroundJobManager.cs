/*
 * Runs Hangfire jobs in this process. Start creates one BackgroundJobServer, and a second Start
 * while it exists does nothing; Stop disposes it so a later Start builds a fresh one. Enqueue puts
 * a job into Hangfire storage, either right away or after a delay, and returns the job id; the job
 * runs when a server processes it.
 */
using System;
using Hangfire;
using Hangfire.Server;

namespace BELVADEX.Caller.Framework.Jobs
{
    /// <summary>
    /// 后台任务（Hangfire）
    /// </summary>
    public interface IBackgroundJob<in TArgs>
    {
        void Execute(PerformContext context, TArgs args);
    }

    /// <summary>
    /// Hangfire 后台任务管理：进程内的 BackgroundJobServer
    /// </summary>
    public class HangfireBackgroundJobManager : BackgroundWorkerBase
    {
        public static HangfireBackgroundJobManager Instance { get; } = new HangfireBackgroundJobManager();

        private BackgroundJobServer server;

        public override void Start()
        {
            if (server == null)
            {
                server = new BackgroundJobServer();
            }
        }

        public override void Stop()
        {
            server?.Dispose();
            server = null;
        }

        /// <summary>
        /// 加入任务队列，有 delay 时延时执行
        /// </summary>
        public string Enqueue<TJob, TArgs>(TArgs args, TimeSpan? delay = null) where TJob : IBackgroundJob<TArgs>
        {
            return delay.HasValue
                ? BackgroundJob.Schedule<TJob>(job => job.Execute(null, args), delay.Value)
                : BackgroundJob.Enqueue<TJob>(job => job.Execute(null, args));
        }
    }
}
