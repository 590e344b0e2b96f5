/****************************************************
工人信息
****************************************************/
namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// 工人信息列表
    /// </summary>
    public class MerchantWorkerInfoDetail
    {
        /// <summary>
        /// 工人Id
        /// </summary>
        public string WorkerId { get; set; }

        /// <summary>
        /// 工人姓名
        /// </summary>
        public string Name { get; set; }
    }
}
