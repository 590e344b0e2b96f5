/*
 * Loads the seed*.json files from App_Data into the in-memory database once at start-up, called
 * from Ioc's kernel creation.
 */
using System.IO;
using System.Linq;
using System.Web.Hosting;
using DomainModel.Repository;
using SqlServerStandIn;

namespace BELVADEX.Caller.Data
{
    /// <summary>
    /// 启动时载入 App_Data 下 seed*.json 中的基础数据
    /// </summary>
    public static class SeedData
    {
        public static void Load()
        {
            // Uses MapPath when running under ASP.NET hosting, otherwise the App_Data folder
            // beside the base directory.
            string folder = HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath("~/App_Data")
                : Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            // Files load in sorted name order, so seed10.json comes before seed2.json. A missing
            // folder makes GetFiles throw.
            foreach (string path in Directory.GetFiles(folder, "seed*.json").OrderBy(p => p))
            {
                InMemoryDatabase.Instance.LoadSeed(path, typeof(IUnitOfWork).Assembly);
            }
        }
    }
}
