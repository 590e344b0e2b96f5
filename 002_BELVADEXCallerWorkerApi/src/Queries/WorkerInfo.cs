/*
 * Defines the worker query model and its query. Find by id loads one undeleted worker. The search
 * overload mirrors MerchantInfoQuery but reads coordinates from the worker's latitude and
 * longitude and the area from AreaCode. FindCollected resolves each favorite id through Find by
 * id. ToInfo copies fields and picture names, then adds marks through ProviderSearch.WithMarks.
 */
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.Framework.BasicModels;
using DomainModel.Aggregate;
using DomainModel.Enum;

namespace Queries
{
    /// <summary>
    /// 师傅信息（查询模型）
    /// </summary>
    public class WorkerInfo : ProviderInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// The raw stored value, not prefixed with a picture path.
        /// </summary>
        public string HeadPortrait { get; set; }

        public string Location { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public int WorkLife { get; set; }

        public bool CanCall { get; set; }

        public bool AllowAcceptOrder { get; set; }

        /// <summary>
        /// Holds picture names only, taken from the worker's LifePictures.
        /// </summary>
        public List<string> LifePictures { get; set; }

        public List<string> WorkPictures { get; set; }
    }

    namespace Query
    {
        /// <summary>
        /// 师傅信息查询
        /// </summary>
        public interface IWorkerInfoQuery
        {
            /// <summary>
            /// Returns null when the worker is absent or deleted.
            /// </summary>
            WorkerInfo Find(int workerId, int clientId);

            /// <summary>
            /// 附近提供这些服务（含子类型）的师傅，由近到远
            /// </summary>
            /// <param name="serviceTypeIds">服务类型</param>
            /// <param name="coordinates">客户位置</param>
            /// <param name="distance">距离（米）</param>
            /// <param name="areaCode">区域码（行政区划代码前 4 位）</param>
            /// <param name="total">师傅总数</param>
            /// <param name="clientId">客户Id（收藏、点赞），0 为未登录</param>
            /// <param name="ignoreDistance">不限距离（同区域）</param>
            IEnumerable<WorkerInfo> Find(int[] serviceTypeIds, Coordinates coordinates, int distance, int areaCode, ref int total, int clientId, bool ignoreDistance);

            /// <summary>
            /// 客户收藏的师傅（分页，page 从 1 开始）
            /// </summary>
            IList<WorkerInfo> FindCollected(int clientId, int page, int size, out int total);
        }

        public class WorkerInfoQuery : IWorkerInfoQuery
        {
            public WorkerInfo Find(int workerId, int clientId)
            {
                var worker = new Repository<Worker>().First(a => a.Id == workerId && !a.IsDelete);
                if (worker == null)
                {
                    return null;
                }
                return ToInfo(worker, clientId);
            }

            public IEnumerable<WorkerInfo> Find(int[] serviceTypeIds, Coordinates coordinates, int distance, int areaCode, ref int total, int clientId, bool ignoreDistance)
            {
                var ids = ProviderSearch.WithChildren(serviceTypeIds);
                // Every undeleted worker is loaded first, and the service filter runs on that
                // list.
                var workers = new Repository<Worker>().Find(a => !a.IsDelete).Where(a => a.Services.Any(s => !s.IsDelete && ids.Contains(s.ServiceTypeId)));
                // The coordinates are built from the worker's string fields; values that do not
                // parse make ProviderSearch drop the worker.
                var nearby = ProviderSearch.Nearby(workers, a => new Coordinates { Latitude = a.Latitude, Longitude = a.Longitude }, a => a.AreaCode,
                    coordinates, distance, areaCode, ignoreDistance);
                // Total equals the full match count, and every match is returned.
                total = nearby.Count;
                return nearby.Select(a => ToInfo(a, clientId)).ToList();
            }

            public IList<WorkerInfo> FindCollected(int clientId, int page, int size, out int total)
            {
                // Each id costs one repository lookup. Deleted workers come back null and are
                // removed, so a page may hold fewer than size items while total still counts them.
                return ProviderSearch.CollectedIds(clientId, UserType.Worker, page, size, out total)
                    .Select(id => Find(id, clientId))
                    .Where(a => a != null)
                    .ToList();
            }

            private static WorkerInfo ToInfo(Worker worker, int clientId)
            {
                return ProviderSearch.WithMarks(new WorkerInfo
                {
                    Id = worker.Id,
                    Name = worker.Name,
                    PhoneNumber = worker.PhoneNumber,
                    HeadPortrait = worker.HeadPortrait,
                    Location = worker.Location,
                    Latitude = worker.Latitude,
                    Longitude = worker.Longitude,
                    WorkLife = worker.WorkLife,
                    CanCall = worker.CanCall,
                    AllowAcceptOrder = worker.AllowAcceptOrder,
                    LifePictures = worker.LifePictures.Select(p => p.Name).ToList(),
                    WorkPictures = worker.WorkPictures.Select(p => p.Name).ToList()
                }, worker.Id, UserType.Worker, clientId);
            }
        }
    }
}
