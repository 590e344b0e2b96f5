// Stand-in for the Taobao Life (淘生活) order sync component (ProcessorTaolifeSync): status changes sent to the
// platform are recorded in the outbox (channel Taolife) and always accepted.
namespace ProcessorTaolifeSync
{
    public class Timer
    {
        /// <summary>Sends status 3 (accepted), 4 (worker assigned, with the worker) or 5 (finished); true means the platform refused.</summary>
        public bool IsChangeTaolifeStatusError(int status, long taobaoOrderId, ServerInfo serverInfo = null)
        {
            Stubs.Outbox.Write("Taolife", taobaoOrderId.ToString(), $"status={status} server={serverInfo?.serverName} {serverInfo?.serverPhone}");
            return false;
        }

        /// <summary>Writes a line to the component's log (here: the trace output), tagged with the log switch it belongs to.</summary>
        public void LogInfo(string message, string source = null, ConfigKeyItems item = ConfigKeyItems.Default)
        {
            System.Diagnostics.Trace.WriteLine($"[{item}] {source} {message}");
        }
    }

    /// <summary>The component's log switches.</summary>
    public enum ConfigKeyItems
    {
        Default = 0,
        OrderOpen = 1,
    }

    public class ServerInfo
    {
        public string serverName { get; set; }

        public string serverPhone { get; set; }
    }
}
