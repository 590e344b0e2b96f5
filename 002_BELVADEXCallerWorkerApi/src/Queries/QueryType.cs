namespace Queries
{
    /// <summary>
    /// 服务商查询方式
    /// </summary>
    public enum QueryType
    {
        /// <summary>关键字</summary>
        Keywords = 0,
        /// <summary>地址</summary>
        Address = 1,
        /// <summary>服务分类</summary>
        ServiceTypeId = 2,
    }

    /// <summary>
    /// 服务商类型
    /// </summary>
    public enum TypeValue
    {
        /// <summary>全部</summary>
        all = 0,
        /// <summary>师傅</summary>
        worker = 1,
        /// <summary>商户</summary>
        business = 2,
    }
}
