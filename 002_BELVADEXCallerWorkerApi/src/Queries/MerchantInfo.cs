/*
 * Defines the merchant query model and the query that fills it. Find widens the requested service
 * types with their child types and keeps undeleted merchants that offer one of them. It filters
 * and orders them by area and distance through ProviderSearch.Nearby and maps each one to
 * MerchantInfo. FindCollected maps one page of the client's favorite merchant ids instead. ToInfo
 * computes the rank fields against the full list of undeleted merchants and then adds favorite and
 * praise marks through ProviderSearch.WithMarks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.Framework.BasicModels;
using DomainModel.Aggregate;
using DomainModel.Enum;

namespace Queries
{
    /// <summary>
    /// 商户信息（查询模型）
    /// </summary>
    public class MerchantInfo : ProviderInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>详细地址</summary>
        public string Address { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public string Number { get; set; }

        public string Property { get; set; }

        public DateTime EstablishedTime { get; set; }

        public string MainBusiness { get; set; }

        public string Area { get; set; }

        public string Scale { get; set; }

        public int StaffNumber { get; set; }

        public string ServiceTime { get; set; }

        public string ServiceScope { get; set; }

        public string Intro { get; set; }

        public string Signature { get; set; }

        public bool CanCall { get; set; }

        public int OrderCount { get; set; }

        /// <summary>接单量超过的商户比例（0 到 1）</summary>
        public double OrderRank { get; set; }

        /// <summary>
        /// Filled from the merchant's CallCount.
        /// </summary>
        public int PhoneCount { get; set; }

        /// <summary>呼叫量超过的商户比例（0 到 1）</summary>
        public double PhoneRank { get; set; }

        public int Grade { get; set; }

        /// <summary>等级超过的商户比例（0 到 1）</summary>
        public double GradeRank { get; set; }

        /// <summary>评价数</summary>
        public int EvaluationCount { get; set; }

        /// <summary>门面照</summary>
        public List<MerchantPictures> FacadePictures { get; set; }

        /// <summary>其他照片</summary>
        public List<MerchantPictures> Pictures { get; set; }

        public List<MerchantAttestation> BusinessSystemCertification { get; set; }

        public List<MerchantService> Services { get; set; }
    }

    namespace Query
    {
        /// <summary>
        /// 商户信息查询
        /// </summary>
        public interface IMerchantInfoQuery
        {
            /// <summary>
            /// 附近提供这些服务（含子类型）的商户，由近到远
            /// </summary>
            /// <param name="serviceTypeIds">服务类型</param>
            /// <param name="coordinates">客户位置</param>
            /// <param name="distance">距离（米）</param>
            /// <param name="areaCode">区域码（行政区划代码前 4 位）</param>
            /// <param name="total">商户总数</param>
            /// <param name="clientId">客户Id（收藏、点赞），0 为未登录</param>
            /// <param name="ignoreDistance">不限距离（同区域）</param>
            IEnumerable<MerchantInfo> Find(int[] serviceTypeIds, Coordinates coordinates, int distance, int areaCode, ref int total, int clientId, bool ignoreDistance);

            /// <summary>
            /// 客户收藏的商户（分页，page 从 1 开始）
            /// </summary>
            IList<MerchantInfo> FindCollected(int clientId, int page, int size, out int total);
        }

        public class MerchantInfoQuery : IMerchantInfoQuery
        {
            /// <summary>
            /// The returned list holds every nearby match, not a page, and total is set to its
            /// size.
            /// </summary>
            public IEnumerable<MerchantInfo> Find(int[] serviceTypeIds, Coordinates coordinates, int distance, int areaCode, ref int total, int clientId, bool ignoreDistance)
            {
                var ids = ProviderSearch.WithChildren(serviceTypeIds);
                // This list serves both as the candidate set and as the ranking population, so
                // ranks compare against every undeleted merchant, not only the nearby ones.
                var all = new Repository<Merchant>().Find(a => !a.IsDelete);
                // A merchant qualifies when any of its undeleted services has a type in the
                // widened set.
                var merchants = all.Where(a => a.Services.Any(s => !s.IsDelete && ids.Contains(s.ServiceTypeId)));
                // A merchant without an address gets area code 0, which Nearby treats as unknown
                // and lets through; missing coordinates make it drop out.
                var nearby = ProviderSearch.Nearby(merchants, a => a.Address?.Coordinates, a => a.Address?.Code ?? 0,
                    coordinates, distance, areaCode, ignoreDistance);
                total = nearby.Count;
                return nearby.Select(a => ToInfo(a, all, clientId)).ToList();
            }

            public IList<MerchantInfo> FindCollected(int clientId, int page, int size, out int total)
            {
                var all = new Repository<Merchant>().Find(a => !a.IsDelete);
                // Ids come newest favorite first. Ids whose merchant is deleted or absent are
                // dropped, so a page may hold fewer than size items while total still counts them.
                return ProviderSearch.CollectedIds(clientId, UserType.Merchant, page, size, out total)
                    .Select(id => all.FirstOrDefault(a => a.Id == id))
                    .Where(a => a != null)
                    .Select(a => ToInfo(a, all, clientId))
                    .ToList();
            }

            /// <param name="merchant">商户</param>
            /// <param name="all">全部商户（排名）</param>
            /// <param name="clientId">客户Id</param>
            private static MerchantInfo ToInfo(Merchant merchant, IList<Merchant> all, int clientId)
            {
                // Street and house number are joined directly; a null part adds nothing.
                return ProviderSearch.WithMarks(new MerchantInfo
                {
                    Id = merchant.Id,
                    Name = merchant.Name,
                    PhoneNumber = merchant.PhoneNumber,
                    Address = merchant.Address?.Street + merchant.Address?.HouseNumber,
                    Latitude = merchant.Address?.Coordinates?.Latitude,
                    Longitude = merchant.Address?.Coordinates?.Longitude,
                    Number = merchant.Number,
                    Property = merchant.Property,
                    EstablishedTime = merchant.EstablishedTime,
                    MainBusiness = merchant.MainBusiness,
                    Area = merchant.Area,
                    Scale = merchant.Scale,
                    StaffNumber = merchant.StaffNumber,
                    ServiceTime = merchant.ServiceTime,
                    ServiceScope = merchant.ServiceScope,
                    Intro = merchant.Intro,
                    Signature = merchant.Signature,
                    CanCall = merchant.CanCall,
                    OrderCount = merchant.OrderCount,
                    OrderRank = Rank(all, merchant, a => a.OrderCount),
                    PhoneCount = merchant.CallCount,
                    PhoneRank = Rank(all, merchant, a => a.CallCount),
                    Grade = merchant.Grade,
                    GradeRank = Rank(all, merchant, a => a.Grade),
                    FacadePictures = merchant.Pictures.Where(p => p.PictureType == MerchantPictureTypeEnum.Facade).ToList(),
                    Pictures = merchant.Pictures.Where(p => p.PictureType != MerchantPictureTypeEnum.Facade).ToList(),
                    BusinessSystemCertification = merchant.Attestations.ToList(),
                    Services = merchant.Services.Where(s => !s.IsDelete).ToList()
                }, merchant.Id, UserType.Merchant, clientId);
            }

            /// <summary>超过的商户比例：数值低于该商户的商户数 / 商户总数</summary>
            private static double Rank(IList<Merchant> all, Merchant merchant, Func<Merchant, int> value)
            {
                // Counts strictly lower values, so ties do not count as exceeded. For example,
                // with values 1, 3, 3 and 5 and this merchant at 3, the result is 1/4 = 0.25. An
                // empty list gives 0. Each call scans the whole list.
                return all.Count == 0 ? 0 : (double)all.Count(a => value(a) < value(merchant)) / all.Count;
            }
        }
    }
}
