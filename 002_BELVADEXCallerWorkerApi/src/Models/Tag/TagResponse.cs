/*
 * Holds a tag's Id, TagName and Remark; both strings stay null when unset.
 */
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Tag
{
    public class TagResponse
    {
        public int Id { get; set; }

        public string TagName { get; set; }

        public string Remark { get; set; }
    }
}
