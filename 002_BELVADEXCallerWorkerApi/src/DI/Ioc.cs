/*
 * Builds the single Ninject kernel that the application resolves services from, on the first use
 * of Ioc. Repository classes are bound by scanning the data namespace and the rest by hand. Seed
 * data is loaded before the kernel is returned, so the first call to Ioc.Kernel or Ioc.Get also
 * fills the in-memory database.
 */
using System.Linq;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.Framework.CAPTCHA;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Repository;
using Ninject;

namespace BELVADEX.Caller.DI
{
    /// <summary>
    /// 依赖注入容器
    /// </summary>
    public static class Ioc
    {
        public static IKernel Kernel { get; } = CreateKernel();

        // 订单部分（Order）：Ioc.Get<T>() 即 Kernel.Get<T>()
        public static T Get<T>(params Ninject.Parameters.IParameter[] parameters) => Kernel.Get<T>(parameters);

        private static IKernel CreateKernel()
        {
            var kernel = new StandardKernel();
            //仓储：BELVADEX.Caller.Data 中的每个仓储类绑定到它实现的仓储接口
            foreach (var type in typeof(UnitOfWork).Assembly.GetTypes().Where(t => t.Namespace == typeof(UnitOfWork).Namespace && t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
            {
                // Only non-generic interfaces declared directly in IUnitOfWork's namespace match,
                // and Repository<T> itself is excluded as a generic definition. Interfaces in
                // sub-namespaces such as DomainModel.Repository.NewService do not match, so they
                // need the explicit bindings below.
                foreach (var contract in type.GetInterfaces().Where(i => i.Namespace == typeof(IUnitOfWork).Namespace && !i.IsGenericType))
                {
                    kernel.Bind(contract).To(type);
                }
            }
            kernel.Bind<ITokenRepository>().To<TokenRepository>();
            kernel.Bind<ICAPTCHARepository>().To<CAPTCHARepository>();
            kernel.Bind<Queries.Query.IWorkerInfoQuery>().To<Queries.Query.WorkerInfoQuery>();
            //商户（Merchant）：服务属性仓储、提现申请处理
            kernel.Bind<DomainModel.Repository.NewService.IServicePropertyRepository>().To<ServicePropertyRepository>();
            kernel.Bind<DomainModel.Service.IAccountWithdrawalsProcessor>().To<DomainModel.Service.AccountWithdrawalsProcessor>();
            //服务商（Provider）：附近/搜索、收藏
            kernel.Bind<Queries.Query.IMerchantInfoQuery>().To<Queries.Query.MerchantInfoQuery>();
            kernel.Bind<DomainModel.Contract.ISearchTextParserProcessor>().To<DomainModel.Service.SearchTextParserProcessor>();
            // 订单部分（Order）
            kernel.Bind<DomainModel.Contract.IOrderSettlementProcessor>().To<DomainModel.Service.OrderSettlementProcessor>();
            kernel.Bind<DomainModel.Contract.IActivityNgProcessor>().To<DomainModel.Service.ActivityNgProcessor>();
            // Runs inside kernel creation, so seeding happens once, before any resolved repository
            // is used.
            SeedData.Load();
            return kernel;
        }
    }
}
