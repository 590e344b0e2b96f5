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
    }

    public class ServerInfo
    {
        public string serverName { get; set; }

        public string serverPhone { get; set; }
    }
}
