using System;
using System.Configuration;
using System.Reflection;

namespace BELVADEX.Caller.Tests.Framework
{
    /// <summary>
    /// On Mono, the first use of System.Web hosting types outside a host (HostingEnvironment.MapPath in the
    /// library, the log folder) swaps in the web configuration system, which does not read this assembly's
    /// .config in xunit's AppDomain. Every Framework test takes that swap here first, under a lock, and puts
    /// the test configuration back.
    /// </summary>
    public abstract class FrameworkTest
    {
        private static readonly object gate = new object();
        private static bool done;

        protected FrameworkTest()
        {
            Ensure();
        }

        public static void Ensure()
        {
            lock (gate)
            {
                if (done)
                    return;
                _ = System.Web.Hosting.HostingEnvironment.IsHosted;
                Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
                MethodInfo change = typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static);
                if (client != null && change != null)
                    change.Invoke(null, new[] { Activator.CreateInstance(client, true) });
                _ = ConfigurationManager.AppSettings["RedisHost"];
                _ = ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                done = true;
            }
        }
    }
}
