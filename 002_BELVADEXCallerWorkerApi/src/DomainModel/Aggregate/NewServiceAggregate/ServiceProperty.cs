namespace DomainModel.Aggregate.NewServiceAggregate
{
    /// <summary>
    /// 服务产品
    /// </summary>
    public partial class ServiceProduct
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 服务属性（产品下的服务项目）
    /// </summary>
    public partial class ServiceProperty
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ServiceTypeId { get; set; }

        public int Product_Id { get; set; }

        public ServiceProduct ServiceProduct { get; set; }

        public bool IsDelete { get; set; }
    }
}
