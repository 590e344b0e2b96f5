/*
 * Response model for an activity. Its Id, Name and Description are copied from an Activity entity.
 * The empty constructor leaves all three null.
 */
using DomainModel.Aggregate.ActivityAggregate;

namespace WebApiCommon.ResponseBody
{
    /// <summary>
    /// 订单参加的活动
    /// </summary>
    public class ActivityResponse
    {
        public ActivityResponse()
        {
        }

        public ActivityResponse(Activity activity)
        {
            // The Id is sent as text.
            Id = activity.Id.ToString();
            Name = activity.Name;
            Description = activity.Description;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
