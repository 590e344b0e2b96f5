using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Data;
using DomainModel.Aggregate;

namespace Queries
{
    /// <summary>
    /// 师傅信息（查询模型）
    /// </summary>
    public class WorkerInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public string HeadPortrait { get; set; }

        public string Location { get; set; }

        public string Latitude { get; set; }

        public string Longitude { get; set; }

        public int WorkLife { get; set; }

        public bool CanCall { get; set; }

        public bool AllowAcceptOrder { get; set; }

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
            WorkerInfo Find(int workerId, int clientId);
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
                return new WorkerInfo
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
                };
            }
        }
    }
}
