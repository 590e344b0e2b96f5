/*
 * Turns free search text into the ids of matching service types. A type matches when its name
 * appears in the text or the text appears in its name; deleted types and ids of zero or less are
 * skipped.
 */
using System.Linq;
using DomainModel.Contract;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 搜索文字解析：文字提到的服务类型（名称出现在文字中，或文字是名称的一部分）
    /// </summary>
    public class SearchTextParserProcessor : ISearchTextParserProcessor
    {
        private readonly IServiceTypeRepository serviceTypeRepository;

        public SearchTextParserProcessor(IServiceTypeRepository serviceTypeRepository)
        {
            this.serviceTypeRepository = serviceTypeRepository;
        }

        public SearchTextResult Parse(string text)
        {
            // Null or blank text gives an empty id array without querying the repository. Matching
            // uses plain string Contains, so text "aircon repair" matches a type named "aircon".
            text = (text ?? string.Empty).Trim();
            var ids = text.Length == 0
                ? new int[0]
                : serviceTypeRepository.Find(t => !t.IsDelete && t.Id > 0)
                    .Where(t => !string.IsNullOrEmpty(t.Name) && (text.Contains(t.Name) || t.Name.Contains(text)))
                    .Select(t => t.Id)
                    .ToArray();
            return new SearchTextResult { serviceTypeIds = ids };
        }
    }
}
