namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    public  class DepositInfo
    {
        /// <summary>
        /// 订金金额
        /// </summary>
        public string DepositAmount { get; set; }

        /// <summary>
        /// 订金是否已经支付
        /// </summary>
        public string DepositIsPayOff { get; set; }
    }
}
