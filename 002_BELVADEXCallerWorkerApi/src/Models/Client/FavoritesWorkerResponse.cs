/*
 * Wraps the user's favorite workers as mWorker entries. The list starts empty, so callers can add
 * to it at once and an unfilled response has an empty list rather than null.
 */
using System.Collections.Generic;
using System.Web;
using BELVADEX.Caller.WorkerApi.Models.Worker;

namespace BELVADEX.Caller.WorkerApi.Models.Client
{
    /// <summary>
    /// 获取师傅收藏列表返回
    /// </summary>
    public class FavoritesWorkerResponse
    {
        public FavoritesWorkerResponse()
        {
            WorkerFavoritesList = new List<mWorker>();
        }

        /// <summary>
        /// 师傅列表
        /// </summary>
        public List<mWorker> WorkerFavoritesList
        {
            get;
            set;
        }
    }
}
