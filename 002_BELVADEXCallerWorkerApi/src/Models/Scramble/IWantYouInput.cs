/*
 * Groups Token, RewardId and OrderId as strings; none is validated, so any may be null.
 */
namespace BELVADEX.Caller.WorkerApi.Models.Scramble
{
    public class IWantYouInput
    {
        public string Token { set; get; }

        public string RewardId { set; get; }

        public string OrderId { set; get; }

    }

}
