using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Stubs;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    /// <summary>
    /// Starts the HTTP and SMTP stand-ins of stubs/ once for the tests that reach remote servers.
    /// </summary>
    public class StandIns : IDisposable
    {
        private readonly StandInServer server = new StandInServer();
        private readonly SmtpStandIn smtp = new SmtpStandIn();

        public StandIns()
        {
            FrameworkTest.Ensure();
            server.Start(ConfigurationManager.AppSettings["StandInPrefix"]);
            smtp.Start(2526);
        }

        public void Dispose()
        {
            server.Stop();
            smtp.Stop();
        }

        /// <summary>The outbox lines that contain the marker.</summary>
        public static string[] Outbox(string marker)
        {
            return File.Exists(Stubs.Outbox.FilePath) ? File.ReadAllLines(Stubs.Outbox.FilePath).Where(l => l.Contains(marker)).ToArray() : new string[0];
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
