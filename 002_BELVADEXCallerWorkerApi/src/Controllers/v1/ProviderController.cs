/*
 * Answers a provider search: it reads an optional token, search settings and a coordinate pair
 * from a JSON body, reverse-geocodes the coordinates into a numeric region code, then fills one
 * ProviderResponse with workers, businesses or both. Index drives the flow. It passes the same
 * response object, region code, fixed distance and client id into GetWorker and GetBusiness. Each
 * of those resolves its query service from the Ninject kernel and appends mapped results to its
 * own list. Both take service type ids either by parsing free text or by splitting a
 * comma-separated id list.
 */
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.WorkerApi.Models.Worker;
using BELVADEX.Caller.Framework.BasicModels;
using Queries.Query;
using BELVADEX.Caller.WorkerApi.Models.Business;
using DomainModel.Contract;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.BD_API;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using WebApiCommon;
using BELVADEX.Caller.DI;
namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{ 
    /// <summary>
    /// 服务商
    /// </summary>
    public class ProviderController : ApiController
    {
        /// <summary>
        /// 查询附近/搜索服务商
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<ProviderResponse> Index(JObject obj)
        {
            // Meta is set only at the two return points, so a geocoding failure returns a response
            // with no Body.
            BaseResponse<ProviderResponse> result = new BaseResponse<ProviderResponse>();
            int intClientId = 0;
            ProviderResponse info = new ProviderResponse();
            dynamic token = obj;
            Meta meta = new Meta();

            // With no Token field, or when VerifyToken returns null, intClientId stays 0 and the
            // search runs as anonymous; the id is passed unchanged to both queries.
            if (token.Token != null)
            {
                var helper = new Helper();
                IToken myToken = helper.VerifyToken(token.Token.ToString(), ref meta);
                if (myToken != null)
                {
                    var modelRepository = DI.Ioc.Kernel.Get<IClientRepository>();
                    // A verified token whose user has no client record falls back to an anonymous
                    // search with client id 0.
                    intClientId = modelRepository.First(t => t.UserId == myToken.UserId)?.Id ?? 0;
                }

                //本人的token
            }
            // A missing field makes the indexer return null, which Convert.ToInt32 turns into 0,
            // so absent Type or QueryType read as 0 instead of throwing.
            int type = Convert.ToInt32(obj["Type"]);
            // With no QueryStr a fixed default keyword is used; the text matters only for keyword
            // and address searches.
            string query = obj["QueryStr"]?.ToString() ?? "小时工";

            int queryType = Convert.ToInt32(obj["QueryType"]);
            string serviceId = obj["ServiceId"]?.ToString();//服务类型
            Coordinates coordinates = new Coordinates();
            coordinates.Latitude = obj["Latitude"]?.ToString();
            coordinates.Longitude = obj["Longitude"]?.ToString();
            // The radius is fixed at 5000 and not taken from the request.
            int distance = 5000;
            //根据经度纬度查询地址，从这里面取到区域码
            var result2 = GeocodingAPI.ReGeocoding(coordinates.Longitude, coordinates.Latitude);
            // ReGeocoding takes longitude first; a null result or any nonzero status ends the
            // request with the result2Failed error code.
            if (result2 == null || result2.status != 0)
            {
                result.Meta = new Meta { ErrorCode = ((int)ErrorCode.result2Failed).ToString(), ErrorMsg = ErrorCode.result2Failed.GetDescriptionFromEnumValue() };
                return result;
            }
            // Only the first four characters of adcode are kept, e.g. "440305" gives 4403, and
            // this code is passed to both searches.
            int code = Convert.ToInt32(result2.result.addressComponent.adcode.Substring(0, 4));
            // A Type matching none of the three cases leaves both lists empty but still reports
            // success.
            switch (type)
            {
                case (int)TypeValue.all:
                    GetWorker(info, queryType, query, serviceId, coordinates, distance, code, intClientId);
                    // For all, workers are added before businesses into the same response object.
                    GetBusiness(info, queryType, query, serviceId, coordinates, distance, code, intClientId);
                    break;
                case (int)TypeValue.worker:
                    GetWorker(info, queryType, query, serviceId, coordinates, distance, code, intClientId);
                    break;
                case (int)TypeValue.business:
                    GetBusiness(info, queryType, query, serviceId, coordinates, distance, code, intClientId);
                    break;
            }

            result.Meta = new Meta { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue() };
            result.Body = info;
            return result;
        }

        /// <summary>
        /// 获取小能人
        /// </summary>
        /// <param name="info"></param>
        /// <param name="type">查询类型</param>
        /// <param name="query">查询参数</param>
        /// <param name="servicetype"></param>
        /// <param name="coordinates"></param>
        /// <param name="distance"></param>
        /// <param name="code"></param>
        /// <param name="intClientId"></param>
        private void GetWorker(ProviderResponse info, int type, string query, string servicetype, Coordinates coordinates, int distance, int code, int intClientId)
        {
            var worker = DI.Ioc.Kernel.Get<IWorkerInfoQuery>();
            int total = 0;
            // Keywords and Address share one path that parses the free text into service type ids;
            // any other QueryType adds nothing to the list.
            switch (type)
            {
                case (int)Queries.QueryType.Keywords:
                case (int)Queries.QueryType.Address:
                    var searchTextParserProcessor = DI.Ioc.Kernel.Get<ISearchTextParserProcessor>();
                    var searchTextResult = searchTextParserProcessor.Parse(query);
                    foreach (var v in worker.Find(searchTextResult.serviceTypeIds
                        , coordinates
                        , distance
                        , code
                        , ref total
                        , intClientId, false))
                    {
                        info.Workers.Add(new mWorker(v));
                    }
                    break;
                case (int)Queries.QueryType.ServiceTypeId:
                    // ServiceTypeId mode expects ServiceId as comma-separated integers, e.g. "3,7"
                    // becomes {3, 7}; a non-numeric piece makes Convert.ToInt32 throw.
                    foreach (var v in worker.Find(servicetype.Split(',')
                        .Select(t => Convert.ToInt32(t)).ToArray()
                        , coordinates
                        , distance
                        , code
                        , ref total
                        , intClientId, false))
                    {
                        info.Workers.Add(new mWorker(v));
                    }
                    break;
            }
        }

        /// <summary>
        /// 获取小本生意
        /// </summary>
        /// <param name="info"></param>
        /// <param name="type">1关键字/地址搜索，2服务分类</param>
        /// <param name="query"></param>
        /// <param name="serviceType"></param>
        /// <param name="coordinates"></param>
        /// <param name="distance"></param>
        /// <param name="code"></param>
        /// <param name="intClientId"></param>
        private void GetBusiness(ProviderResponse info, int type, string query, string serviceType, Coordinates coordinates, int distance, int code, int intClientId)
        {
            int total = 0;

            var merchant = DI.Ioc.Kernel.Get<IMerchantInfoQuery>();
            // Same branching as GetWorker, but merchants are queried and mapped into
            // info.Business, so changes to parsing or query arguments should be kept in step
            // between the two.
            switch (type)
            {
                case (int)Queries.QueryType.Keywords:
                case (int)Queries.QueryType.Address:

                    var searchTextParserProcessor = DI.Ioc.Kernel.Get<ISearchTextParserProcessor>();
                    var searchTextResult = searchTextParserProcessor.Parse(query);

                    foreach (var v in merchant.Find(searchTextResult.serviceTypeIds
                        , coordinates
                        , distance
                        , code
                        , ref total
                        , intClientId, false))
                    {
                        info.Business.Add(new mBusiness(v));
                    }
                    break;

                case (int)Queries.QueryType.ServiceTypeId:
                    // The comma-separated integer rule from the worker path applies to serviceType
                    // here too.
                    foreach (var v in merchant.Find(serviceType.Split(',')
                        .Select(t => Convert.ToInt32(t)).ToArray()
                        , coordinates
                        , distance
                        , code
                        , ref total
                        , intClientId, false))
                    {
                        info.Business.Add(new mBusiness(v));
                    }
                    break;
            }

        }
    }
}
