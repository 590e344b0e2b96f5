// Stand-in for the delivery of SMS, push and mail messages (SMS gateway, GeTui, JPush, SMTP server):
// each message is recorded as one line (time, channel, receiver, text) in the site's App_Data/outbox.log.
using System;
using System.IO;
using System.Web.Hosting;

namespace Stubs
{
    public static class Outbox
    {
        private static readonly object locker = new object();

        /// <summary>App_Data/outbox.log of the site when hosted, else under the program's base directory.</summary>
        public static string FilePath => Path.Combine(
            HostingEnvironment.IsHosted ? HostingEnvironment.ApplicationPhysicalPath : AppDomain.CurrentDomain.BaseDirectory,
            "App_Data", "outbox.log");

        public static void Write(string channel, string receiver, string text)
        {
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), channel, receiver,
                (text ?? "").Replace("\r", " ").Replace("\n", " "));
            lock (locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, line + Environment.NewLine);
            }
        }
    }
}
