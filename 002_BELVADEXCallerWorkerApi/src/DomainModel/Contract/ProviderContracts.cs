namespace DomainModel.Contract
{
    /// <summary>
    /// 商户
    /// </summary>
    public interface IMerchant
    {
        int Id { get; }
    }

    /// <summary>
    /// 搜索文字解析：从文字中找出服务类型
    /// </summary>
    public interface ISearchTextParserProcessor
    {
        SearchTextResult Parse(string text);
    }

    /// <summary>
    /// 搜索文字解析结果
    /// </summary>
    public class SearchTextResult
    {
        /// <summary>文字中提到的服务类型</summary>
        public int[] serviceTypeIds { get; set; }
    }
}
