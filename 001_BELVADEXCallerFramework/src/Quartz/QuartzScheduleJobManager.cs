/*
 * Owns one Quartz IScheduler tied to the background worker's lifecycle, built in the constructor
 * from ConfigService.QuartzJobStore. "RAM" gives an in-memory job store; any other value gives a
 * clustered SQL Server ADO job store reading the CallerEntities_QuartzSchedule connection string,
 * and both use 10 threads. ScheduleAsync lets callers configure a job and a trigger through
 * callbacks and registers them, while Start and Stop run the scheduler alongside the base worker.
 */
using System;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using System.Collections.Specialized;

using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicModels;


namespace BELVADEX.Caller.Framework.Quartz
{
    /// <summary>
    /// Quartz作业管理器
    /// </summary>

    public class QuartzScheduleJobManager : BackgroundWorkerBase, IQuartzScheduleJobManager
    {
        /// <summary>
        /// 作业调度器
        /// </summary>
        /// <value></value>

        public IScheduler Scheduler { get; protected set; }

        /// <summary>
        /// 构造一个调度器
        /// </summary>

        public QuartzScheduleJobManager()
        {
            // construct a scheduler factory
            // 作业存储（appSettings QuartzJobStore）：RAM 为内存存储，SqlServer 为数据库存储
            NameValueCollection props = ConfigService.QuartzJobStore == "RAM" ? new NameValueCollection
            {
                {"quartz.jobStore.type", "Quartz.Simpl.RAMJobStore, Quartz"},
                {"quartz.threadPool.threadCount", "10" }
            } : new NameValueCollection
            {
                {"quartz.jobStore.driverDelegateType", "Quartz.Impl.AdoJobStore.SqlServerDelegate, Quartz"},        
                {"quartz.jobStore.dataSource", "myDS"},
                {"quartz.dataSource.myDS.provider", "SqlServer"},
                {"quartz.serializer.type", "binary"},
                {"quartz.dataSource.myDS.connectionString", System.Configuration.ConfigurationManager.ConnectionStrings["CallerEntities_QuartzSchedule"].ConnectionString},
                // 作业持久化配置
                {"quartz.jobStore.type", "Quartz.Impl.AdoJobStore.JobStoreTX, Quartz"}, // 存储类型
                {"quartz.jobStore.tablePrefix", "QRTZ_"}, //数据库表
                {"quartz.scheduler.instanceId", "AUTO"},  //如果使用集群，必须使用AUTO属性
                {"quartz.jobStore.clustered", "true"},    //开启群集
                {"quartz.threadPool.threadCount", "10" }, // 线程数
                {"quartz.threadPool.type", "Quartz.Simpl.SimpleThreadPool, Quartz"} //线程池类型
            };
            // The scheduler is obtained by blocking on Result, so a bad configuration fails the
            // constructor with an AggregateException.
            ISchedulerFactory schedulerFactory = new StdSchedulerFactory(props);
            // get a scheduler
            Scheduler = schedulerFactory.GetScheduler().Result;
        }
        /// <summary>
        /// 创建一个异步作业
        /// </summary>
        /// <typeparam name="TJob"></typeparam>
        /// <param name="configureJob"></param>
        /// <param name="configureTrigger"></param>

        public Task ScheduleAsync<TJob>(Action<JobBuilder> configureJob, Action<TriggerBuilder> configureTrigger) where TJob : IJob
        {

            var jobBuilder = JobBuilder.Create<TJob>();
            configureJob(jobBuilder);
            var jobDetail = jobBuilder.Build();

            var triggerBuilder = TriggerBuilder.Create();
            configureTrigger(triggerBuilder);
            var trigger = triggerBuilder.Build();

            // Blocks until the job and trigger are stored, so the returned task is already
            // complete; a failure is thrown synchronously, wrapped in AggregateException, not
            // through the task.
            Scheduler.ScheduleJob(jobDetail, trigger).Wait();
            return Task.FromResult(0);
        }

        /// <summary>
        /// 开始
        /// </summary>
        public override void Start()
        {
            base.Start();
            // After starting, Clear removes all jobs and triggers from the store, including rows
            // kept by the database store, so jobs scheduled before Start are lost and must be
            // scheduled afterwards.
            Scheduler.Start().Wait();

            //相关调度作业清除
            Scheduler.Clear().Wait();
        }
        /// <summary>
        /// 停止
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            // Shutdown runs after the base worker stops and blocks until the scheduler has shut
            // down.
            Scheduler.Shutdown().Wait();
        }
    }
}
