/*
 * Starts the Quartz schedule manager, schedules CountJob to fire now and repeat once after 300 ms,
 * and waits up to ten seconds for both runs.
 */
using System.Threading;
using System.Threading.Tasks;
using BELVADEX.Caller.Framework.Quartz;
using Quartz;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    public class QuartzTests : FrameworkTest
    {
        public class CountJob : JobBase
        {
            /// <summary>
            /// Static so every job instance counts down the same event; WithRepeatCount(1) gives
            /// two firings, matching the count of 2.
            /// </summary>
            public static readonly CountdownEvent Runs = new CountdownEvent(2);

            public override Task Execute(IJobExecutionContext context)
            {
                Runs.Signal();
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void ScheduledJobRunsOnItsTrigger()
        {
            var manager = new QuartzScheduleJobManager();
            manager.Start();
            manager.ScheduleAsync<CountJob>(j => j.WithIdentity("count"), t => t.StartNow().WithSimpleSchedule(s => s.WithInterval(System.TimeSpan.FromMilliseconds(300)).WithRepeatCount(1))).Wait();
            Assert.True(CountJob.Runs.Wait(10000));
            manager.Stop();
        }
    }
}
