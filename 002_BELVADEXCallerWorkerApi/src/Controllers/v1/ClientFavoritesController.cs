/*
 * Exposes four POST actions that let a signed-in client add or remove a worker or merchant from
 * its favorites and read back its favorite workers or merchants. Each action first checks the
 * Token field of the JSON body with Helper.VerifyToken, which fills a Meta by ref; when no token
 * comes back, that Meta is returned with no body. The client is then loaded by the token's UserId.
 * The toggle actions load the target by Id and pass client and target to a CollectorProcessor from
 * the Ninject kernel. The list actions read one page from a query service and wrap each row in a
 * response model.
 */
using System;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries;
using Queries.Query;
using System.Collections.Generic;
using System.Web.Http;
using DomainModel;
using DomainModel.Aggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Business;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Client;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.WorkerApi.Models.Worker;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    /// <summary>
    /// 客户收藏Controller
    /// </summary>
    public class ClientFavoritesController: ApiController
    {
        /// <summary>
        /// Shared static Helper used for token checks by WorkerList, Business and BusinessList;
        /// Worker creates its own instance instead.
        /// </summary>
        public static readonly Helper myHelper = new Helper();

        /// <summary>
        /// 收藏骑手
        /// </summary>
        [HttpPost]
        public BaseResponse<object> Worker(JObject obj)
        {
            BaseResponse<object> thisResponse = new BaseResponse<object>();
            Meta thisMeta = new Meta(); //构建返回体meta

            // Unlike the other actions, this one reads Token, Id and Type through dynamic binding,
            // so a missing Token is not turned into null by a null-conditional call.
            dynamic t = obj; //实例化此Json对象
            

            IToken myToken = new Helper().VerifyToken(t.Token.ToString(), ref thisMeta); //验证Token

            // A null token means verification failed, and thisMeta already holds the reason that
            // VerifyToken wrote into it.
            if (myToken == null)
            {
                thisResponse.Meta = thisMeta; //传入校验失败的Meta
                return thisResponse;
            }
            

            // The client comes from the token's UserId rather than from the request body, so the
            // favorite is always recorded for the caller's own client record.
            var thisClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);


            // The dynamic JToken is converted to int implicitly by this assignment.
            int myWorkerId = t.Id;

            var thisWorker = Ioc.Kernel.Get<IWorkerRepository>().First(a => a.Id == myWorkerId);

            var thisCollectorProcessor = Ioc.Kernel.Get<CollectorProcessor>();
            

            // This default ActionResult is what stays when Type is neither 1 nor 2, and its
            // IsSuccess then decides the reply.
            ActionResult myResult = new ActionResult();
            // Type 1 adds the worker to favorites and Type 2 removes it; for example,
            // {"Id":5,"Type":2} plus a valid Token cancels the favorite for worker 5.
            switch ((int)t.Type)
            {
                case 1 :
                    myResult = thisCollectorProcessor.Collect(thisClient, thisWorker);
                    break;
                case 2 :
                    myResult = thisCollectorProcessor.CancelCollect(thisClient, thisWorker);
                    break;
            }

            if (myResult.IsSuccess)
            {
                // The error code is the enum's integer value written as a string.
                thisResponse.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
                thisResponse.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            }
            else
            {
                thisResponse.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Fial_RequestFaile).ToString();
                // On failure, the processor's own message is passed to the caller.
                thisResponse.Meta.ErrorMsg = myResult.Message;
            }

            return thisResponse;
        }
        /// <summary>
        /// 获取客户搜藏骑手列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<FavoritesWorkerResponse> WorkerList(JObject obj)
        {
            // thisResponse is the body model and hisResponse is the envelope that carries Meta
            // around it.
            var thisResponse = new FavoritesWorkerResponse();

            var hisResponse = new BaseResponse<FavoritesWorkerResponse>();
            
            Meta thisMeta = new Meta(); //构建返回体meta

            var myToken = myHelper.VerifyToken(obj["Token"]?.ToString(), ref thisMeta); //验证Token

            if (myToken == null)
            {
                hisResponse.Meta = thisMeta; //传入校验失败的Meta
                return hisResponse;
            }

            var thisClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);

            var thisIWorkerinfoQuery = Ioc.Kernel.Get<Queries.Query.IWorkerInfoQuery>();

            var count = 0;
            // Asks for page 1 with 100 rows, so a client with more than 100 favorites gets only
            // the first 100; the total written to count is not put in the response.
            IList<WorkerInfo> thisWorkerinfos = thisIWorkerinfoQuery.FindCollected(thisClient.Id, 1, 100, out count);
            // The list is created before the loop, so a client with no favorites gets an empty
            // list rather than a null one.
            thisResponse.WorkerFavoritesList = new List<mWorker>();


            foreach (var workerInfo in thisWorkerinfos)
            {
                thisResponse.WorkerFavoritesList.Add(new mWorker(workerInfo));
            }

            // Only ErrorCode is set on success here; ErrorMsg is left as the default Meta has it,
            // unlike in Worker.
            hisResponse.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
            hisResponse.Body = thisResponse;
            return hisResponse;
        }
        /// <summary>
        /// 收藏商户
        /// </summary>
        [HttpPost]
        public BaseResponse<object> Business(JObject obj)
        {
            BaseResponse<object> thisResponse = new BaseResponse<object>();
            Meta thisMeta = new Meta(); //构建返回体meta

            var myToken = myHelper.VerifyToken(obj["Token"]?.ToString(), ref thisMeta); //验证Token

            if (myToken == null)
            {
                thisResponse.Meta = thisMeta; //传入校验失败的Meta
                return thisResponse;
            }

            var thisClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);

            // If the Id field is missing, the indexer yields null and Convert.ToInt32(null) gives
            // 0, so the lookup searches for merchant 0.
            var myMerchantId = Convert.ToInt32(obj["Id"]);

            var thisMerchant = Ioc.Kernel.Get<IMerchantRepository>().First(a => a.Id == myMerchantId);

            var thisCollectorProcessor = Ioc.Kernel.Get<CollectorProcessor>();
            // A missing Type likewise becomes 0, which matches neither case and leaves the default
            // ActionResult.
            var myType = Convert.ToInt32(obj["Type"]);
            ActionResult myResult = new ActionResult();
            switch (myType)
            {
                case 1:
                    myResult = thisCollectorProcessor.Collect(thisClient, thisMerchant);
                    break;
                case 2:
                    myResult = thisCollectorProcessor.CancelCollect(thisClient, thisMerchant);
                    break;
            }

            if (myResult.IsSuccess)
            {
                thisResponse.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
            }
            else
            {
                thisResponse.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Fial_RequestFaile).ToString();
                thisResponse.Meta.ErrorMsg = myResult.Message;
            }

            return thisResponse;
        }
        /// <summary>
        ///     获取客户搜藏商户列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<FavoritesBusinessResponse> BusinessList(JObject obj)
        {
            BaseResponse<FavoritesBusinessResponse> thisResponse = new BaseResponse<FavoritesBusinessResponse>();
            Meta thisMeta = new Meta(); //构建返回体meta

            var myToken = myHelper.VerifyToken(obj["Token"]?.ToString(), ref thisMeta); //验证Token

            if (myToken == null)
            {
                thisResponse.Meta = thisMeta; //传入校验失败的Meta
                return thisResponse;
            }
            var thisClient = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId);

            var thisBusinessResponse = new FavoritesBusinessResponse();

            var thisImerchantinfoQuery = Ioc.Kernel.Get<IMerchantInfoQuery>();

            var count = 0;
            // Same fixed first page of 100 as WorkerList.
            IList<MerchantInfo> thisMerchantinfos = thisImerchantinfoQuery.FindCollected(thisClient.Id, 1, 100, out count);
            // As in WorkerList, the list exists even when the query returns no rows.
            thisBusinessResponse.BusinessFavoritesList = new List<mBusiness>();
            foreach (var merchantInfo in thisMerchantinfos)
            {
                thisBusinessResponse.BusinessFavoritesList.Add(new mBusiness(merchantInfo));
            }

            thisResponse.Meta.ErrorCode = Convert.ToInt32(ErrorCode.Success).ToString();
            thisResponse.Body = thisBusinessResponse;
            return thisResponse;
        }
    }
}
