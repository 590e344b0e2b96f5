/*
 * Marks a ServiceType as popular by pointing at it through ServiceTypeId.
 */
namespace DomainModel.Aggregate
{
    /// <summary>
    /// 热门服务类型
    /// </summary>
    public class HotServiceType
    {
        public int Id { get; set; }

        public int ServiceTypeId { get; set; }

        public ServiceType ServiceType { get; set; }
    }
}
