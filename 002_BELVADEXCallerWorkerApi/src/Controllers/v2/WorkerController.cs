/*
 * Exposes version 2 HTTP actions for workers. Every action takes a JSON body as a JObject and
 * answers with a BaseResponse whose Meta carries an error code and message. StartOrSuspendAccept
 * and IsCall pass the body to a shared Framework Worker helper, which fills Meta by reference. The
 * other actions resolve repositories from the Ioc kernel directly. GetQRCode hands a logged-in
 * user a temporary QR-code URL, and UploadQRCode later matches a scanned URL back to its owner to
 * record a recommendation inside a transaction.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.QRCodeAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json.Linq;
using Ninject;
using Queries.Query;
using System;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Cors;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Worker;
using BELVADEX.Caller.DI;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Models.Tag;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// 服务商相关操作
    /// </summary>
    public class WorkerController : ApiController
    {
        /// <summary>
        /// One helper per controller instance. Its methods return a status string and report errors
        /// only through the Meta passed by ref.
        /// </summary>
        private readonly Framework.Worker.Worker Worker = new Framework.Worker.Worker();

        /// <summary>
        /// 即时接启/即时接启
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public BaseResponse<object> StartOrSuspendAccept(JObject obj)
        {
            dynamic objData = obj;
            Meta meta = new Meta();
            // Whatever code and message the helper writes into meta are returned unchanged,
            // together with the status string as Body.Status.
            string status = Worker.StartOrSuspendAccept(objData, ref meta);
            var data = new
            {
                Status = status
            };
            BaseResponse<object> response = new BaseResponse<object>
            {
                Meta = meta,
                Body = data
            };
            return response;
        }

        /// <summary>
        /// 是否开启自动呼叫
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public BaseResponse<object> IsCall(JObject obj)
        {
            dynamic objData = obj;
            Meta meta = new Meta();
            // Same pattern as StartOrSuspendAccept: the helper's string becomes Body.Status and
            // its meta becomes the response Meta.
            string isCall = Worker.IsCall(objData, ref meta);
            var data = new
            {
                Status = isCall
            };
            BaseResponse<object> response = new BaseResponse<object>
            {
                Meta = meta,
                Body = data
            };
            return response;
        }

        /// <summary>
        /// 获取推荐二维码
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<QRCodeResponse> GetQRCode(JObject obj)
        {
            BaseResponse<QRCodeResponse> response = new BaseResponse<QRCodeResponse>();
            var token = obj.GetValue("Token").ToString();
            // A token with no stored match counts as not logged in and ends the call with
            // PleaseLogin before any user lookup.
            var userToken = Ioc.Kernel.Get<ITokenRepository>().First(token);
            if (userToken == null)
            {
                // The error code is sent as text made from the enum value's GetHashCode, and the
                // message comes from the enum's description.
                response.Meta.ErrorCode = ErrorCode.PleaseLogin.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.PleaseLogin);
                return response;
            }
            var user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == userToken.UserId);
            response.Body = new QRCodeResponse();
            // The URL comes from a temporary QR scene tied to this user. UploadQRCode finds the
            // scene again by exact URL and reads its OwnerId as the recommender.
            response.Body.Url = QRCodeHelper.GetTempQRCodeScene(user).QRCodeUrl;
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            return response;
        }


        /// <summary>
        /// 获取基本信息/此获取并不是完全类，只返回id，name，phone，city，area，address，information
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<WorkerInfoResponse> Index(JObject obj)
        {

            WorkerInfoResponse Result = new WorkerInfoResponse();
            // The JToken is converted directly, so a missing WorkerId reaches Convert.ToInt32 as
            // null and becomes 0.
            int id = Convert.ToInt32(obj["WorkerId"]);
            // This is the viewer's client id. It stays 0 when no token is sent, the token
            // fails verification or the viewer is no client, and the query then runs for an anonymous viewer.
            int clientId = 0;
            dynamic dynamicObj = obj;
            Meta meta = new Meta();

            if (dynamicObj.Token != null)
            {
                // VerifyToken may write into meta, but that meta is never returned. The response
                // below reports Success whether or not verification passed.
                IToken myToken = new Helper().VerifyToken(dynamicObj.Token.ToString(), ref meta);

                if (myToken != null)
                {
                    // When the token's user has no client record, the null-conditional yields null
                    // and clientId stays 0.
                    clientId = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId)?.Id ?? 0;
                }
            }

            IWorkerInfoQuery workerQuery = Ioc.Kernel.Get<IWorkerInfoQuery>();
            // Find takes the viewed worker id first and the viewer's client id second.
            Result.Worker = new mWorker(workerQuery.Find(id, clientId));

            // The body is always built from Find's result. No code in this method checks whether
            // the worker exists.
            var response = new BaseResponse<WorkerInfoResponse>
            {
                Meta = { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) },
                Body = Result
            };
            return response;
        }

        /// <summary>
        /// 上传二维码
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> UploadQRCode(JObject obj)
        {
            BaseResponse<object> response = new BaseResponse<object>();
            var token = obj.GetValue("Token").ToString();
            var url = obj.GetValue("Url").ToString();
            var userToken = Ioc.Kernel.Get<ITokenRepository>().First(token);
            if (userToken == null)
            {
                response.Meta.ErrorCode = ErrorCode.PleaseLogin.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.PleaseLogin);
                return response;
            }

            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            // The same unit of work is passed by parameter name, and the third argument lets it
            // reach nested resolutions. This lets UserProcessor write inside the transaction
            // opened below.
            var constructorArgument = new Ninject.Parameters.ConstructorArgument("unitOfWork", unitOfWork, true);
            using (var transaction = unitOfWork.BeginTransaction())
            {
                var userRepository = Ioc.Kernel.Get<IUserRepository>();
                var user = userRepository.First(a => a.UserId == userToken.UserId);
                // The scanned URL must equal a stored QRCodeUrl exactly. Otherwise the call ends
                // with TempQRCodeSceneInvalid.
                var result = Ioc.Kernel.Get<ITempQRCodeSceneRepository>().First(a => a.QRCodeUrl == url);
                if (result == null)
                {
                    response.Meta.ErrorCode = ErrorCode.TempQRCodeSceneInvalid.GetHashCode().ToString();
                    response.Meta.ErrorMsg = "无效二维码";
                    return response;
                }
                var owner = userRepository.First(a => a.UserId == result.OwnerId);
                // The scanning user must have registered strictly after the QR owner. For example,
                // an owner created on day 1 and a user on day 2 passes, but equal times are
                // rejected.
                if (user.CreateTime <= owner.CreateTime)
                {
                    response.Meta.ErrorCode = ErrorCode.WorkerRecommendedWorkerStatusError.GetHashCode().ToString();
                    response.Meta.ErrorMsg = "推荐人注册时间不能晚于被推荐人";
                    return response;
                }

                // RecommendUserId is nullable. Only a positive value counts as an existing
                // recommender, so null or 0 lets the user be bound.
                if (user.RecommendUserId > 0 && user.RecommendUserId != null)
                {
                    response.Meta.ErrorCode = ErrorCode.WorkerRecommendedWorkerStatusError.GetHashCode().ToString();
                    response.Meta.ErrorMsg = user.Name + "已存在推荐人";
                    return response;
                }

                // SetRecommendInfo receives the owner first and the scanning user second. Its
                // result decides whether the transaction is committed or rolled back.
                var result1 = Ioc.Kernel.Get<UserProcessor>(constructorArgument).SetRecommendInfo(owner, user);
                if (result1.IsSuccess)
                {
                    response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
                    transaction.Commit();
                }
                else
                {
                    // On failure, the processor's own error code and message replace the response
                    // Meta before rollback. On success, ErrorMsg is left unset.
                    response.Meta.ErrorCode = result1.ErrorCode.GetHashCode().ToString();
                    response.Meta.ErrorMsg = result1.Message;
                    transaction.RollBack();
                }
            }


            return response;
        }

        [HttpPost]
        public BaseResponse<TagListResponse> GetWorkerTags(JObject obj)
        {
            Meta meta = new Meta();
            BaseResponse<TagListResponse> response = new BaseResponse<TagListResponse>();
            // The null-conditional turns a missing WorkerId into null, which the blank check below
            // rejects with Fail.
            var workerId = obj["WorkerId"]?.ToString();
            if (string.IsNullOrWhiteSpace(workerId))
            {
                response.Meta.ErrorCode = ErrorCode.Fail.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Fail);
                return response;
            }
            // The id has already been checked as non-blank, but int.Parse still throws on text
            // that is not a whole number.
            int workerIdInt = int.Parse(workerId);

            // An id with no worker record returns WorkerInvalid and an empty Body.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(item => item.Id == workerIdInt);
            if (worker == null)
            {
                response.Meta.ErrorCode = ErrorCode.WorkerInvalid.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WorkerInvalid);
                return response;
            }
            // Only approved, non-deleted tags owned by this worker's user are returned, and the
            // owner type must match the user type.
            var tags = Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == worker.UserId &&
            a.OwnerType == worker.UserType &&
            a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success && a.IsDelete==false);
            // The filtered tags are wrapped as they are, so a worker with no matching tags still
            // gets Success and an empty list.
            TagListResponse taglist = new TagListResponse(tags);
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            response.Body = taglist;
            return response;
        }
    }
}
