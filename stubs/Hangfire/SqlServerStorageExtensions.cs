// Stand-in for Hangfire.SqlServer's UseSqlServerStorage: there is no SQL Server here, so the
// named storage hands on to Hangfire.InMemory and the enqueued jobs run in-process.
namespace Hangfire
{
    public static class SqlServerStorageExtensions
    {
        public static IGlobalConfiguration UseSqlServerStorage(this IGlobalConfiguration configuration, string nameOrConnectionString)
        {
            return configuration.UseInMemoryStorage();
        }
    }
}
