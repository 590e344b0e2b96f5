/*
 * Base for background services; Start and Stop do nothing unless a subclass overrides them.
 */
namespace BELVADEX.Caller.Framework
{
    /// <summary>
    /// 后台任务基类
    /// </summary>
    public abstract class BackgroundWorkerBase
    {
        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }
    }
}
