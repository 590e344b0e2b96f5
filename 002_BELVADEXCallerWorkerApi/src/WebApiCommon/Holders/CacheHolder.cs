/*
 * MerchantHolder looks up a non-deleted merchant by id through the Ninject-resolved repository and
 * reduces it to a MerchantInfo. CacheHolder exposes one shared instance.
 */
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using DomainModel.Repository;
using Ninject;

namespace WebApiCommon.Holders
{
    /// <summary>
    /// 常用数据的读取
    /// </summary>
    public static class CacheHolder
    {
        public static MerchantHolder MerchantRepo { get; } = new MerchantHolder();
    }

    /// <summary>
    /// 商户的读取
    /// </summary>
    public class MerchantHolder
    {
        /// <summary>商户；没有时为 null</summary>
        public Task<MerchantInfo> Get(int merchantId)
        {
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.Id == merchantId);
            // The lookup runs synchronously and is wrapped in a completed Task. Promotion is true
            // only when the merchant is both enabled and accepting orders.
            return Task.FromResult(merchant == null ? null : new MerchantInfo { Id = merchant.Id, Promotion = merchant.IsEnable && merchant.AllowAcceptOrder });
        }
    }

    /// <summary>
    /// 商户
    /// </summary>
    public class MerchantInfo
    {
        public int Id { get; set; }

        /// <summary>是否在接单（推广中）</summary>
        public bool Promotion { get; set; }
    }
}
