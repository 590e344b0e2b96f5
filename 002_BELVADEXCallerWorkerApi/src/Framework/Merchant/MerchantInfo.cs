
/*
 * Declares one dot-separated cache-key format template on the partial MerchantInfo class.
 */
namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    public partial class MerchantInfo
    {
        /// <summary>
        /// Formatting this template with fewer than six arguments throws a FormatException.
        /// </summary>
        private const string CACHE_KEY_Merchant_Add_Worker = "CACHE_KEY_Merchant_Add_Worker.{0}.{1}.{2}.{3}.{4}.{5}";
    }
}
