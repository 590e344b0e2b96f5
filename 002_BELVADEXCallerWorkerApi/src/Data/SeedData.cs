using System.IO;
using System.Web.Hosting;
using DomainModel.Repository;
using SqlServerStandIn;

namespace BELVADEX.Caller.Data
{
    /// <summary>
    /// 启动时载入 App_Data/seed.json 中的基础数据
    /// </summary>
    public static class SeedData
    {
        public static void Load()
        {
            string path = HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath("~/App_Data/seed.json")
                : Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App_Data", "seed.json");
            if (File.Exists(path))
            {
                InMemoryDatabase.Instance.LoadSeed(path, typeof(IUnitOfWork).Assembly);
            }
        }
    }
}
