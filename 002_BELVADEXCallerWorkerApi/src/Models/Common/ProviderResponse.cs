/*
 * Returns recommended providers as four lists: workers and businesses, each split into a main
 * group and an Other group. All four start empty, so a group with no entries is an empty list
 * rather than null.
 */
using System.Collections.Generic;
using System.Web;
using BELVADEX.Caller.WorkerApi.Models.Business;
using BELVADEX.Caller.WorkerApi.Models.Worker;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 服务商推荐返回对象
    /// </summary>
    public class ProviderResponse
    {
        public ProviderResponse()
        {
            Workers = new List<mWorker>();
            Business = new List<mBusiness>();
            OtherWorkers = new List<mWorker>();
            OtherBusiness = new List<mBusiness>();
        }

        public List<mWorker> Workers { get; set; }
        public List<mBusiness> Business { get; set; }
        public List<mWorker> OtherWorkers { get; set; }
        public List<mBusiness> OtherBusiness { get; set; }
    }
}
