/*
 * Holds the favorite and praise fields shared by worker and merchant info, plus the ProviderSearch
 * helpers both queries use. The helpers expand service types by one level, filter and order
 * providers by area and distance, fill the marks for a client, and page a client's favorites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicModels;
using DomainModel.Aggregate;
using DomainModel.Enum;

namespace Queries
{
    /// <summary>
    /// 服务商（师傅、商户）信息中客户的收藏与点赞
    /// </summary>
    public abstract class ProviderInfo
    {
        /// <summary>收藏数</summary>
        public int FavoriteCount { get; set; }

        /// <summary>当前客户是否已收藏</summary>
        public bool IsFavorite { get; set; }

        /// <summary>点赞数</summary>
        public int PraiseCount { get; set; }

        /// <summary>当前客户是否已点赞</summary>
        public bool IsPraise { get; set; }
    }

    namespace Query
    {
        /// <summary>
        /// 服务商查询的共用规则：附近、服务类型、收藏与点赞
        /// </summary>
        internal static class ProviderSearch
        {
            /// <summary>服务类型及其下一级子类型</summary>
            public static HashSet<int> WithChildren(int[] serviceTypeIds)
            {
                // A null array is treated as empty; the set then stays empty and no provider
                // matches.
                var ids = new HashSet<int>(serviceTypeIds ?? new int[0]);
                // Adds only direct children; grandchildren are not included.
                ids.UnionWith(new Repository<ServiceType>().Find(t => !t.IsDelete && ids.Contains(t.ParentId)).Select(t => t.Id).ToList());
                return ids;
            }

            /// <summary>
            /// 附近的服务商，由近到远：区域码相同（服务商区域码未知时不限），距离（米）以内（ignoreDistance 时不限距离）
            /// </summary>
            public static List<T> Nearby<T>(IEnumerable<T> providers, Func<T, Coordinates> coordinatesOf, Func<T, int> areaCodeOf,
                Coordinates coordinates, int distance, int areaCode, bool ignoreDistance)
            {
                // A provider's area code divided by 100 must equal areaCode, so a provider code of
                // 430102 matches 4301, and code 0 always passes. Providers with unusable
                // coordinates are dropped even when ignoreDistance is set. Otherwise a provider
                // 1.2 km away is kept for distance 1500.
                return providers
                    .Where(p => areaCodeOf(p) == 0 || areaCodeOf(p) / 100 == areaCode)
                    .Select(p => new { Provider = p, Km = Km(coordinatesOf(p), coordinates) })
                    .Where(x => x.Km != null && (ignoreDistance || x.Km * 1000 <= distance))
                    .OrderBy(x => x.Km)
                    .Select(x => x.Provider)
                    .ToList();
            }

            /// <summary>两点距离（千米）；坐标不全时为 null</summary>
            private static double? Km(Coordinates a, Coordinates b)
            {
                // Null unless both points have latitude and longitude that parse as numbers.
                return IsSet(a) && IsSet(b) ? GPSHelper.GetDistance(a, b) : (double?)null;
            }

            private static bool IsSet(Coordinates c)
            {
                // A null Coordinates or null text fails to parse and counts as unset.
                return double.TryParse(c?.Latitude, out _) && double.TryParse(c?.Longitude, out _);
            }

            /// <summary>填入服务商的收藏数、点赞数，以及客户是否已收藏、已点赞</summary>
            public static T WithMarks<T>(T info, int ownerId, UserType ownerType, int clientId) where T : ProviderInfo
            {
                // All favorite and praise rows for the owner are loaded, then counted and searched
                // for the client.
                var favorites = new Repository<Favorite>().Find(a => a.OwnerType == ownerType && a.OwnerId == ownerId);
                var praises = new Repository<Praise>().Find(a => a.OwnerType == ownerType && a.OwnerId == ownerId);
                info.FavoriteCount = favorites.Count;
                // clientId 0 marks true only if some row carries ClientId 0.
                info.IsFavorite = favorites.Any(a => a.ClientId == clientId);
                info.PraiseCount = praises.Count;
                info.IsPraise = praises.Any(a => a.ClientId == clientId);
                return info;
            }

            /// <summary>客户收藏的服务商Id，按收藏时间由新到旧分页</summary>
            public static List<int> CollectedIds(int clientId, UserType ownerType, int page, int size, out int total)
            {
                var favorites = new Repository<Favorite>().Find(a => a.ClientId == clientId && a.OwnerType == ownerType);
                // Total counts every favorite of this owner type before paging.
                total = favorites.Count;
                // Pages are 1-based: page 2 with size 10 skips the 10 newest favorites.
                return favorites.OrderByDescending(a => a.CreateTime).Skip((page - 1) * size).Take(size).Select(a => a.OwnerId).ToList();
            }
        }
    }
}
