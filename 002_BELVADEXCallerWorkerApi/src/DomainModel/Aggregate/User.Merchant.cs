/*
 * Extends User with a soft-delete flag and an invitation code, and MobileDevice with a push-device
 * identifier.
 */
using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    public partial class User : IUser
    {
        public bool IsDelete { get; set; }

        /// <summary>邀请码</summary>
        public string RecommendationCode { get; set; }
    }

    public partial class MobileDevice
    {
        /// <summary>推送设备Id</summary>
        public string PushDeviceId { get; set; }
    }
}
