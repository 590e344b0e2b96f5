/*
 * Simple pair of a code string and its display title.
 */
namespace BELVADEX.Caller.Framework.Utils
{
    /// <summary>
    /// 编码-名称
    /// </summary>
    public class CodeTitle
    {
        public string Code { get; set; }

        public string Title { get; set; }
    }
}
