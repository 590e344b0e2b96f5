/*
 * Same three properties as LockIWantYouMerchantModel; UserId is 0 when never set.
 */
namespace BELVADEX.Caller.WorkerApi.Models.Scramble
{
    public class LockIWantYouWorkerModel
    {
        public int UserId { set; get; }
        public string RewardId { set; get; }
        public string OrderId { set; get; }
      
    }
  
}
