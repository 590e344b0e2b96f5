/*
 * Half of the job arguments for MerchantAssignWorkerNotifyJob; its Execute reads only OrderId and
 * IsMerchantWorkerWantYou.
 */
namespace WebApiCommon.Jobs
{
    /// <summary>
    /// 商户指派骑士的通知参数：主订单号、派单费用、订单号、服务子编码、骑士
    /// </summary>
    public partial class MerchantAssignWorkerNotifyJobArgs
    {
        public string MasterOrderCode { get; set; }

        public decimal MerchantCost { get; set; }

        public string ServiceOrderCode { get; set; }

        public string ServiceSubCode { get; set; }

        public int WorkerId { get; set; }
    }
}
