using System.Threading.Tasks;
using Quartz;

namespace BELVADEX.Caller.Framework.Quartz
{
    /// <summary>
    /// 作业基类
    /// </summary>
    public abstract class JobBase : IJob
    {
        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="context"></param>
        public abstract Task Execute(IJobExecutionContext context);
    }
}
