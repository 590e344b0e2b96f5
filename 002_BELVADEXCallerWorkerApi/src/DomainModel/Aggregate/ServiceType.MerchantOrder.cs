namespace DomainModel.Aggregate
{
    public partial class ServiceType
    {
        /// <summary>服务类型的子编码</summary>
        public string SubCode { get; set; }
    }
}
