/*
 * Runs the site for the site tests. xUnit creates one SiteFixture for the site collection; its
 * constructor runs site.sh start and its Dispose runs site.sh stop. Tests reach the site through
 * its shared HttpClient, either directly or through Post, which returns the HTTP status together
 * with the reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Starts the site with the README's start script once for all site tests, and stops it after.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// The repository root is the nearest folder above the test output that holds site.sh.
        /// </summary>
        public static readonly string Root = FindRoot();
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + (Environment.GetEnvironmentVariable("SITE_PORT") ?? "8080") + "/") };

        public SiteFixture()
        {
            Script("start");
        }

        public void Dispose()
        {
            Script("stop");
        }

        /// <summary>Posts a JSON body and returns the status code and the parsed reply.</summary>
        public (int Status, JObject Reply) Post(string url, object body)
        {
            var response = Http.PostAsync(url, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json")).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            // A reply not starting with { is wrapped as {raw: text}, so callers such as the 404
            // checks still get a JObject.
            return ((int)response.StatusCode, text.StartsWith("{") ? JObject.Parse(text) : new JObject { ["raw"] = text });
        }

        public static string OutboxLastLine()
        {
            string[] lines = File.ReadAllLines(Path.Combine(Root, "002_BELVADEXCallerWorkerApi/src/App_Data/outbox.log"));
            // An empty outbox.log makes this index throw.
            return lines[lines.Length - 1];
        }

        private static void Script(string verb)
        {
            var process = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "site.sh") + " " + verb) { UseShellExecute = false });
            // Waits up to 300000 ms, i.e. five minutes, for the script.
            process.WaitForExit(300000);
            if (process.ExitCode != 0) throw new InvalidOperationException("site.sh " + verb + " failed");
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "site.sh"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>
    /// Ties every class marked [Collection("site")] to this one fixture, and xUnit runs those
    /// classes one after another.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
