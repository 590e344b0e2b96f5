namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户提供的服务
    /// </summary>
    public class MerchantService
    {
        public int Id { get; set; }

        public int MerchantId { get; set; }

        public int ServiceTypeId { get; set; }

        public ServiceType ServiceType { get; set; }

        public bool IsDelete { get; set; }
    }
}
