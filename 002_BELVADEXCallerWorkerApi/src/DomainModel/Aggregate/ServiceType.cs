namespace DomainModel.Aggregate
{
    /// <summary>
    /// 服务类型
    /// </summary>
    public partial class ServiceType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ParentId { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 服务配置（计价方式、计价单位）
    /// </summary>
    public class ServiceConfiguration
    {
        public int Id { get; set; }

        public int ServiceTypeId { get; set; }

        public int? PriceType { get; set; }

        public string PriceUnit { get; set; }
    }

    /// <summary>
    /// 计价单位
    /// </summary>
    public class UOM
    {
        public int Id { get; set; }

        public string UnitName { get; set; }
    }

    /// <summary>
    /// 服务默认价格（CityCode 为 0 时全国通用）
    /// </summary>
    public class ServiceDefaultPrice
    {
        public int Id { get; set; }

        public int ServiceTypeId { get; set; }

        public int CityCode { get; set; }

        public decimal MinPrice { get; set; }

        public decimal MaxPrice { get; set; }
    }
}
