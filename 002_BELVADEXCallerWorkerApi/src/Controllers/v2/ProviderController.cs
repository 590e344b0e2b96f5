/*
 * Serves a POST search for nearby workers and businesses around a point. Index reads the request
 * fields from the JSON body and, when a token verifies, takes a client id from it. It then
 * reverse-geocodes the coordinates into an area code and dispatches on Type to GetWorker,
 * GetBusiness or both. Each helper turns the query into service type ids and runs a location
 * search. Both write into one shared ProviderResponse. A failed geocode returns only an error Meta
 * with no body.
 */
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries;
using Queries.Query;
using System;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.BD_API;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.WorkerApi.Models.Business;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.WorkerApi.Models.Worker;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// 服务提供种类统一接口
    /// </summary>
    public class ProviderController : ApiController
    {
        /// <summary>
        /// 获取附近列表（商家、服务人员）
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public WebApiCommon.BaseResponse<ProviderResponse> Index(JObject obj)
        {
            // Both branches below return this object, but Body is assigned only on the success
            // path.
            var response = new BaseResponse<ProviderResponse>();
            int intClientId = 0;
            var response1 = new ProviderResponse();
            // The dynamic view lets Token be probed as a property, so a body without Token skips
            // verification and keeps client id 0.
            dynamic dynObj = obj;
            Meta tokenMeta = new Meta();

            if (dynObj.Token != null)
            {
                // A null result from VerifyToken leaves intClientId at 0, the same as sending no
                // token.
                IToken myToken = new BELVADEX.Caller.WorkerApi.Framework.Common.Helper().VerifyToken(dynObj.Token.ToString(), ref tokenMeta);
                if (myToken != null)
                {
                    // A verified token whose user has no client record falls back to an anonymous
                    // search with client id 0.
                    intClientId = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId)?.Id ?? 0;
                }
            }

            // A missing Type converts to 0. A value matching none of the three cases leaves both
            // lists empty while still reporting NO_ERROR.
            int type = Convert.ToInt32(obj["Type"]);
            string query = obj["QueryStr"]?.ToString() ?? "小时工";//oneNote 默认值不可动

            int queryType = Convert.ToInt32(obj["QueryType"]);
            // This is read only by the ServiceTypeId branch. That branch expects comma-separated
            // integers such as "3,7".
            string serviceId = obj["ServiceId"]?.ToString();

            // The coordinates stay strings and are passed unchanged to both the geocoding call and
            // the provider searches.
            Coordinates coordinates = new Coordinates
            {
                Latitude = obj["Latitude"]?.ToString(),
                Longitude = obj["Longitude"]?.ToString()
            };

            // This radius is fixed for every request, and both helpers receive the same value.
            var distance = 5000;

            // Longitude is passed before latitude here, the reverse of how the object above lists
            // them.
            var adrInfo = GeocodingAPI.ReGeocoding(coordinates.Longitude, coordinates.Latitude);

            // Any non-zero status from the geocoder is treated as a parse failure, the same as a
            // null reply.
            if (adrInfo == null || adrInfo.status != 0)
            {
                response.Meta = new Meta
                {
                    ErrorCode = ((int)ErrorCode.ADDRESS_PARSE_ERROR).ToString(),
                    ErrorMsg = ErrorCode.ADDRESS_PARSE_ERROR.GetDescriptionFromEnumValue()
                };
            }
            else
            {
                // Only the first four characters of the adcode are kept as an integer, so "110105"
                // becomes "1101" and then 1101.
                var code = Convert.ToInt32(adrInfo.result.addressComponent.adcode.Substring(0, 4));

                switch (type)
                {
                    // Both helpers append to the same response1, so Workers and Business are
                    // filled side by side.
                    case (int)TypeValue.all:
                        GetWorker(response1, queryType, query, serviceId, coordinates, distance, code, intClientId);
                        GetBusiness(response1, queryType, query, serviceId, coordinates, distance, code, intClientId);
                        break;
                    case (int)TypeValue.worker:
                        GetWorker(response1, queryType, query, serviceId, coordinates, distance, code, intClientId);
                        break;
                    case (int)TypeValue.business:
                        GetBusiness(response1, queryType, query, serviceId, coordinates, distance, code, intClientId);
                        break;
                }
                // Success is reported whatever the helpers added, including no matches at all.
                response.Meta = new Meta
                {
                    ErrorCode = ((int)ErrorCode.NO_ERROR).ToString(),
                    ErrorMsg = ErrorCode.NO_ERROR.GetDescriptionFromEnumValue()
                };
                response.Body = response1;
            }

            return response;
        }

        /// <summary>
        /// GetWorker appends matches to info.Workers. Keywords and Address queries take the
        /// text-parsing path. ServiceTypeId queries take ids straight from the request.
        /// </summary>
        private void GetWorker(ProviderResponse info, int type, string query, string servicetype, Coordinates coordinates, int distance, int code, int intClientId)
        {
            IWorkerInfoQuery queryUserInfo = Ioc.Kernel.Get<IWorkerInfoQuery>();
            int intTotal = 0;
            switch (type)
            {
                case (int)Queries.QueryType.Keywords:
                case (int)Queries.QueryType.Address:
                    var parser = Ioc.Kernel.Get<DomainModel.Contract.ISearchTextParserProcessor>();
                    // Keyword and address text both go through the same parser, which yields the
                    // service type ids used for the search.
                    var serviceIds = parser.Parse(query);

                    var resultList = queryUserInfo.Find( serviceIds.serviceTypeIds, coordinates, distance, code, ref intTotal, intClientId, false);


                    foreach (var cInfo in resultList)
                    {
                        // Each result is wrapped as an mWorker before being added to the shared
                        // response.
                        info.Workers.Add(new mWorker(cInfo));
                    }
                    break;
                case (int)Queries.QueryType.ServiceTypeId:
                    // For example, "3,7" splits into {"3","7"} and becomes {3,7}. An empty or
                    // non-numeric segment makes Convert.ToInt32 throw.
                    var QyServiceType = servicetype.Split(',');
                    int[] strServiceType = new int[QyServiceType.Length];
                    for (int i = 0; i < QyServiceType.Length; i++)
                    {
                        strServiceType[i] = Convert.ToInt32(QyServiceType[i]);
                    }

                    var serviceResultList = queryUserInfo.Find(strServiceType, coordinates, distance, code, ref intTotal, intClientId, false);

                    foreach (var cInfo in serviceResultList)
                    {
                        info.Workers.Add(new mWorker(cInfo));
                    }
                    break;
                // Other QueryType values add nothing, leaving Workers as it was.
                default:
                    break;
            }


        }

        /// <summary>
        /// GetBusiness follows the same two paths as GetWorker, but it queries merchants and fills
        /// info.Business.
        /// </summary>
        private void GetBusiness(ProviderResponse info, int type, string query, string serviceType, Coordinates coordinates, int distance, int code, int intClientId)
        {
            int intTotal = 0;
            IMerchantInfoQuery query2 = Ioc.Kernel.Get<IMerchantInfoQuery>();

            switch (type)
            {
                case (int)Queries.QueryType.Keywords:
                case (int)Queries.QueryType.Address:
                    //搜索关键字提取
                    var parser = Ioc.Kernel.Get<DomainModel.Contract.ISearchTextParserProcessor>();
                    var serviceIds = parser.Parse(query);

                    // The arguments match the worker search, so businesses are limited to the same
                    // radius, area code and client.
                    var resultList = query2.Find(serviceIds.serviceTypeIds, coordinates, distance, code, ref intTotal, intClientId, false);

                    foreach (var cInfo in resultList)
                    {
                        info.Business.Add(new mBusiness(cInfo));
                    }
                    break;
                case (int)Queries.QueryType.ServiceTypeId:
                    // This parses the same comma-separated format as the worker branch and has the
                    // same failure on a bad segment.
                    var QyServiceType = serviceType.Split(',');
                    int[] strServiceType = new int[QyServiceType.Length];
                    for (int i = 0; i < QyServiceType.Length; i++)
                    {
                        strServiceType[i] = Convert.ToInt32(QyServiceType[i]);
                    }

                    var ql = query2.Find(strServiceType, coordinates, distance, code, ref intTotal, intClientId, false);


                    foreach (var cInfo in ql)
                    {
                        info.Business.Add(new mBusiness(cInfo));
                    }
                    break;
                // Unmatched query types leave Business unchanged.
                default:
                    break;
            }
        }
    }
}
