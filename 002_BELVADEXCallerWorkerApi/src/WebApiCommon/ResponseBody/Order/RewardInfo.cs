/*
 * Response model for a reward: the matched rule's Id and its Amount, both as text.
 */
namespace WebApiCommon.ResponseBody.Order
{
    /// <summary>
    /// 奖励
    /// </summary>
    public class RewardInfo
    {
        public string Id { get; set; }

        public string Amount { get; set; }
    }
}
