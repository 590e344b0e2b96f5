/*
 * Holds one note; only code in this assembly can set its time and content.
 */
using System;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    public class NotesResponse
    {
        public DateTime CreateTime { get; internal set; }
        public string Content { get; internal set; }
        public string CreateUserName { get; set; }
    }
}
