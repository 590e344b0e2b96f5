/*
 * Runs Hangfire jobs end to end: storage goes to the CallerEntities SQL Server connection, the
 * singleton manager starts its in-process server, one job is enqueued now and one delayed by a
 * second, and the test polls the static queue until both have run.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using BELVADEX.Caller.Framework.Jobs;
using Hangfire;
using Hangfire.Server;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    public class JobManagerTests
    {
        public class RecordJob : IBackgroundJob<string>
        {
            public static readonly ConcurrentQueue<string> Ran = new ConcurrentQueue<string>();

            public void Execute(PerformContext context, string args) => Ran.Enqueue(args);
        }

        [Fact]
        public void EnqueuedAndDelayedJobsRunOnTheInProcessServer()
        {
            GlobalConfiguration.Configuration.UseSqlServerStorage("CallerEntities");
            HangfireBackgroundJobManager.Instance.Start();
            try
            {
                HangfireBackgroundJobManager.Instance.Enqueue<RecordJob, string>("now");
                HangfireBackgroundJobManager.Instance.Enqueue<RecordJob, string>("later", TimeSpan.FromSeconds(1));
                var watch = Stopwatch.StartNew();
                // Polls every 200 ms for up to 40 s, because the delayed job only runs once
                // Hangfire's delayed-job scheduler has moved it to the queue, which takes much
                // longer than one second.
                while (RecordJob.Ran.Count < 2 && watch.Elapsed < TimeSpan.FromSeconds(40))
                {
                    Thread.Sleep(200);
                }
                Assert.Equal(new[] { "now", "later" }, RecordJob.Ran.ToArray());
            }
            finally
            {
                // Stopping in finally keeps a failed assertion from leaving the server running for
                // later tests.
                HangfireBackgroundJobManager.Instance.Stop();
            }
        }
    }
}
