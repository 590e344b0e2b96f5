// Stand-in for the delivery of SMS, push and mail messages (SMS gateway, GeTui, JPush, SMTP server):
// each message is recorded as one line (time, channel, receiver, text) in the site's App_Data/outbox.log.
using System;
using System.IO;

namespace Stubs
{
    public static class Outbox
    {
        private static readonly object locker = new object();

        /// <summary>
        /// App_Data/outbox.log under the application base: the site root when hosted, else the program's directory.
        /// (System.Web's HostingEnvironment is not touched: on Mono its first use outside a host swaps the configuration system.)
        /// </summary>
        public static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "outbox.log");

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
