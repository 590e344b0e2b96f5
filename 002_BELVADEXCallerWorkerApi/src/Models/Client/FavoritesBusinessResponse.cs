/*
 * Wraps the user's favorite businesses as mBusiness entries. The list starts empty, so callers can
 * add to it at once and an unfilled response has an empty list rather than null.
 */
using System.Collections.Generic;
using System.Web;
using BELVADEX.Caller.WorkerApi.Models.Business;

namespace BELVADEX.Caller.WorkerApi.Models.Client
{
    /// <summary>
    /// 获取商家收藏列表返回
    /// </summary>
    public class FavoritesBusinessResponse
    {
        public FavoritesBusinessResponse()
        {
            BusinessFavoritesList = new List<mBusiness>();
        }

        /// <summary>
        /// 商家列表
        /// </summary>
        public List<mBusiness> BusinessFavoritesList
        {
            get;
            set;
        }
    }
}
