using System;
using System.Threading.Tasks;
using Quartz;

namespace BELVADEX.Caller.Framework.Quartz
{
    /// <summary>
    /// Quartz作业管理器接口
    /// </summary>
    public interface IQuartzScheduleJobManager
    {
        /// <summary>
        /// 创建一个异步作业
        /// </summary>
        Task ScheduleAsync<TJob>(Action<JobBuilder> configureJob, Action<TriggerBuilder> configureTrigger) where TJob : IJob;

        /// <summary>
        /// 开始
        /// </summary>
        void Start();

        /// <summary>
        /// 停止
        /// </summary>
        void Stop();
    }
}
