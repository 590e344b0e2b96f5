/*
 * Pairs an integer UserId with RewardId and OrderId strings, the same shape as
 * LockIWantYouWorkerModel.
 */
namespace BELVADEX.Caller.WorkerApi.Models.Scramble
{
    public class LockIWantYouMerchantModel
    {
        public int   UserId   { set; get;}
        public string RewardId { set; get; }
        public string OrderId  { set; get; }

    }
}
