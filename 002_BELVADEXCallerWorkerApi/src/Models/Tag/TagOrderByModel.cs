/*
 * Pairs an Id with an integer Sequence, both defaulting to 0, with no range checks.
 */
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Tag
{
    public class TagOrderByModel
    {
        public int Id { get; set; }
        public int Sequence { get; set; }
    }
}
