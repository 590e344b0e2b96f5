/*
 * Holds the tag list for a response, sorted by each tag's OrderBy value. Each entry carries only
 * the tag's id, name and remark.
 */
using System.Collections.Generic;
using System.Linq;

namespace BELVADEX.Caller.WorkerApi.Models.Tag
{
    /// <summary>
    /// 标签列表
    /// </summary>
    public class TagListResponse
    {
        public TagListResponse()
        {
            Tags = new List<TagResponse>();
        }

        public TagListResponse(IList<DomainModel.Aggregate.Tag> tags)
        {
            // Sorts ascending by OrderBy; LINQ's OrderBy is stable, so tags with the same value
            // keep their input order. A null tags list throws ArgumentNullException.
            Tags = tags.OrderBy(t => t.OrderBy).Select(t => new TagResponse { Id = t.Id, TagName = t.TagName, Remark = t.Remark }).ToList();
        }

        public List<TagResponse> Tags { get; set; }
    }
}
