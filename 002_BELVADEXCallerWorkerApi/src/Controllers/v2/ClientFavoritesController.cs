/*
 * Lets an authenticated client add or remove a worker or merchant from its favorites, and read
 * back its favorite workers or merchants. Each action first checks the request's Token through the
 * shared Helper, and if that check fails it returns at once with the Meta the check filled in. It
 * then loads the client whose UserId matches the token. For Type 1 or 2 it passes the client and
 * the target record to CollectorProcessor; for the lists it asks the worker or merchant info query
 * for the client's collected records. Results are reported through Meta.ErrorCode as Success or
 * BizError.
 */
using DomainModel;
using DomainModel.Aggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Controllers.v1;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Business;
using BELVADEX.Caller.WorkerApi.Models.Client;
using BELVADEX.Caller.WorkerApi.Models.Worker;
using Meta = WebApiCommon.Meta;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    public class ClientFavoritesController : ApiController
    {
        /// <summary>
        /// A single Helper instance is shared by every request these actions serve, and only its
        /// VerifyToken is used here.
        /// </summary>
        public static readonly Helper myHelper = new Helper();

        /// <summary>
        /// 订阅/取消订阅 -- 工人
        /// </summary>
        [HttpPost]
        public WebApiCommon.BaseResponse<object> Worker(JObject obj)
        {
            var result = new WebApiCommon.BaseResponse<object>();
            var meta = new WebApiCommon.Meta();

            // VerifyToken receives meta by ref; a null token means the check failed, and the meta
            // it wrote is what the caller gets back, with no Body.
            var myToken = myHelper.VerifyToken(obj["Token"]?.ToString(), ref meta);
            if (null == myToken)
            {
                result.Meta = meta;
                return result;
            }

            // The client is found by the token's UserId, not by any id in the request body, so
            // each call acts only for the caller.
            var myClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);
            // A missing Id key gives a null JToken, which Convert.ToInt32 turns into 0.
            var myWorkerId = Convert.ToInt32(obj["Id"]);

            var myWorker = Ioc.Kernel.Get<IWorkerRepository>().First(a => a.Id == myWorkerId);
            var collectorProcessor = Ioc.Kernel.Get<CollectorProcessor>();
            var f_result = new ActionResult();

            // Type 1 collects and Type 2 cancels; any other value skips both calls, so f_result
            // stays the ActionResult created above and its IsSuccess decides the reply.
            switch (Convert.ToInt32(obj["Type"]))
            {
                case 1:
                    f_result = collectorProcessor.Collect(myClient, myWorker);
                    break;
                case 2:
                    f_result = collectorProcessor.CancelCollect(myClient, myWorker);
                    break;
            }

            if (f_result.IsSuccess)
            {
                // On success the reply carries the enum's numeric value as a string, plus its
                // description text.
                result.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
                result.Meta.ErrorMsg = BELVADEX.Caller.Framework.Utils.EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);

            }
            else
            {
                // On failure the processor's Message is passed through as the error text under the
                // BizError code.
                result.Meta.ErrorCode = Convert.ToInt32(ErrorCode.BizError).ToString();
                result.Meta.ErrorMsg = f_result.Message;
            }

            return result;
        }


        /// <summary>
        /// 收藏工人列表
        /// </summary>
        [HttpPost]
        public WebApiCommon.BaseResponse<FavoritesWorkerResponse> WorkerList(JObject obj)
        {
            var body = new FavoritesWorkerResponse();
            var result = new WebApiCommon.BaseResponse<FavoritesWorkerResponse>();
            var meta = new WebApiCommon.Meta();

            var myToken = myHelper.VerifyToken(obj["Token"]?.ToString(), ref meta);
            if (null == myToken)
            {
                result.Meta = meta;
                return result;
            }

            var myClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);
            var workerInfoQuery = Ioc.Kernel.Get<IWorkerInfoQuery>();

            var pageSize = 0;
            // FindCollected gets the client's Id and the fixed arguments 1 and 100, so no paging
            // values are read from the request.
            var myWorkerInfo = workerInfoQuery.FindCollected(myClient.Id, 1, 100, out pageSize);

            // The list is created before the loop, so an empty query result still gives an empty
            // list in the body rather than null.
            body.WorkerFavoritesList = new List<Models.Worker.mWorker>();
            foreach (var item in myWorkerInfo)
            {
                // Each query record is mapped to the mWorker response model through its
                // constructor.
                body.WorkerFavoritesList.Add(new Models.Worker.mWorker(item));
            }

            // On this path only ErrorCode is set; ErrorMsg is not assigned.
            result.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
            result.Body = body;
            return result;
        }

        /// <summary>
        /// 订阅/取消订阅 -- 商家
        /// </summary>
        [HttpPost]
        public WebApiCommon.BaseResponse<object> Business(JObject obj)
        {
            var result = new WebApiCommon.BaseResponse<object>();
            var meta = new WebApiCommon.Meta();

            var myToken = myHelper.VerifyToken(obj["Token"]?.ToString(), ref meta);
            if (null == myToken)
            {
                result.Meta = meta;
                return result;
            }

            // As in Worker, the acting client comes from the token, and the target merchant from
            // the request's Id.
            var myClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);
            var myMerchantId = Convert.ToInt32(obj["Id"]);
            var myMerchant = Ioc.Kernel.Get<IMerchantRepository>().First(a => a.Id == myMerchantId);
            var collectorProcessor = Ioc.Kernel.Get<CollectorProcessor>();
            int myType = Convert.ToInt32(obj["Type"]);
            var f_result = new ActionResult();

            // Uses the same Type convention as Worker: 1 collects, 2 cancels, and other values
            // keep the initial ActionResult.
            switch (myType)
            {
                case 1:
                    f_result = collectorProcessor.Collect(myClient, myMerchant);
                    break;
                case 2:
                    f_result = collectorProcessor.CancelCollect(myClient, myMerchant);
                    break;
            }

            if (f_result.IsSuccess)
            {
                // Unlike Worker, the success branch here sets only ErrorCode and no ErrorMsg.
                result.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
            }
            else
            {
                result.Meta.ErrorCode = Convert.ToInt32(ErrorCode.BizError).ToString();
                result.Meta.ErrorMsg = f_result.Message;
            }

            return result;
        }


        /// <summary>
        /// 收藏商家列表
        /// </summary>
        [HttpPost]
        public WebApiCommon.BaseResponse<FavoritesBusinessResponse> BusinessList(JObject obj)
        {
            var result = new WebApiCommon.BaseResponse<FavoritesBusinessResponse>();
            var meta = new WebApiCommon.Meta();

            var myToken = myHelper.VerifyToken(obj["Token"]?.ToString(), ref meta);
            if (null == myToken)
            {
                result.Meta = meta;
                return result;
            }

            var myClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);
            var body = new FavoritesBusinessResponse();
            var merchantInfoQuery = Ioc.Kernel.Get<IMerchantInfoQuery>();

            var pageSize = 0;
            // Uses the same fixed arguments 1 and 100 as WorkerList, keyed on the client's Id.
            var myMerchantInfo = merchantInfoQuery.FindCollected(myClient.Id, 1, 100, out pageSize);

            body.BusinessFavoritesList = new List<Models.Business.mBusiness>();
            foreach (var item in myMerchantInfo)
            {
                // Each merchant record is mapped to the mBusiness response model through its
                // constructor.
                body.BusinessFavoritesList.Add(new Models.Business.mBusiness(item));
            }

            // As in WorkerList, success sets the code and attaches the body, which may hold an
            // empty list.
            result.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
            result.Body = body;
            return result;
        }
    }
}
