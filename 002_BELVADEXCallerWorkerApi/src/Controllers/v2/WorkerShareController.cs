/*
 * Web API v2 endpoints that let a worker list, add and delete their own share records, and that
 * log a page view against a share record. Each worker endpoint first passes the body's "Token" to
 * Helper.VerifyToken and returns TokenParameterError when that yields null, so every later query
 * is scoped to the token's UserId. Repositories and ShareProcessor are resolved from the Ninject
 * kernel on each call. Meta carries the outcome as the ErrorCode enum's hash code turned to a
 * string, plus the enum's description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.ShareAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using Newtonsoft.Json.Linq;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    public class WorkerShareController : ApiController
    {

        /// <summary>
        /// Answers both GET and POST. It returns every record whose Ownerid is the token's user and
        /// whose OwnerType is workerShare, so records of other owner types for the same user are
        /// left out. If none match, the list is empty and the response still reports success.
        /// </summary>
        [HttpPost, HttpGet]
        public BaseResponse<List<ShareRecord>> GetShareRecord(JObject obj)
        {
            var meta = new Meta();
            BaseResponse<List<ShareRecord>> response = new BaseResponse<List<ShareRecord>>();
            //验证token
            var token = new Helper().VerifyToken(obj["Token"]?.ToString(), ref meta);

            if (token == null)
            {
                meta.ErrorCode = ErrorCode.TokenParameterError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.TokenParameterError.GetDescriptionFromEnumValue();
                response.Meta = meta;
                return response;
            }

            var shares = Ioc.Kernel.Get<IShareRecordRepository>()
                .Find(s => s.Ownerid == token.UserId && s.OwnerType == (int)OwnerType.workerShare).ToList();

            meta.ErrorCode = ErrorCode.Successful.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Successful.GetDescriptionFromEnumValue();
            response.Meta = meta;
            response.Body = shares;
            return response;
        }

        [HttpPost]
        public BaseResponse<object> AddShareRecord(JObject obj)
        {
            var meta = new Meta();
            BaseResponse<object> response = new BaseResponse<object>();
            //验证token
            var token = new Helper().VerifyToken(obj["Token"]?.ToString(), ref meta);

            if (token == null)
            {
                meta.ErrorCode = ErrorCode.TokenParameterError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.TokenParameterError.GetDescriptionFromEnumValue();
                response.Meta = meta;
                response.Body = false;
                return response;
            }

            // A missing "ID" key becomes -1, and so does an explicit -1; both take the same error
            // branch. Any other value goes through Convert.ToInt32 on the JSON token.
            var shareId = obj["ID"] == null ? -1 : Convert.ToInt32(obj["ID"]);

            if (shareId == -1)
            {
                meta.ErrorCode = ErrorCode.TokenParameterError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.TokenParameterError.GetDescriptionFromEnumValue();
                response.Meta = meta;
                response.Body = false;
                return response;
            }

            // The worker comes from the token's user and the share from the posted id. The new
            // ShareRecord links the two and is stored through ShareProcessor rather than a
            // repository.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(w => w.UserId == token.UserId);

            var share = Ioc.Kernel.Get<IShareRepository>().First(s => s.Id == shareId);

            ShareRecord record = new ShareRecord(worker, share);


            Ioc.Kernel.Get<ShareProcessor>().AddWorkerShareRecord(record);

            meta.ErrorCode = ErrorCode.Successful.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Successful.GetDescriptionFromEnumValue();
            response.Meta = meta;
            return response;
        }

        [HttpPost]
        public BaseResponse<object> DelShareRecord(JObject obj)
        {
            var meta = new Meta();
            BaseResponse<object> response = new BaseResponse<object>();
            //验证token
            var token = new Helper().VerifyToken(obj["Token"]?.ToString(), ref meta);

            if (token == null)
            {
                meta.ErrorCode = ErrorCode.TokenParameterError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.TokenParameterError.GetDescriptionFromEnumValue();
                response.Meta = meta;
                response.Body = false;
                return response;
            }
            // "Ids" must be a JSON array. Each id is looked up only among the caller's own
            // workerShare records, and lookups that yield null are dropped, so only matched
            // records reach DelShareRecord.
            var ids = (JArray)obj["Ids"];
            List<ShareRecord> records = ids.Select(id => Convert.ToInt32(id)).Select(id => Ioc.Kernel.Get<IShareRecordRepository>().First(s => s.Id == id && s.Ownerid == token.UserId && s.OwnerType == (int)OwnerType.workerShare)).Where(@record => @record != null).ToList();
            Ioc.Kernel.Get<ShareProcessor>().DelShareRecord(records);
            meta.ErrorCode = ErrorCode.Successful.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Successful.GetDescriptionFromEnumValue();
            response.Meta = meta;
            // Body is true whenever the token is valid, even if no ids matched and the list passed
            // to the processor was empty.
            response.Body = true;
            return response;
        }
        
        [HttpPost]
        public BaseResponse<object> AddPageRecord(JObject obj)
        {
            BaseResponse<object> response = new BaseResponse<object>();
            var clientIpAddress = string.Empty;
            // When the request carries a Via header, the X-Forwarded-For value is used. If that
            // value is empty, or there is no Via header, the code falls back to REMOTE_ADDR; for
            // example, Via set but X-Forwarded-For empty gives REMOTE_ADDR.
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.ServerVariables["HTTP_VIA"]))
                clientIpAddress =Convert.ToString( HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"]);
            if (string.IsNullOrEmpty(clientIpAddress))
                clientIpAddress = Convert.ToString(HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"]);
            // This action reads "Id" while AddShareRecord reads "ID". JObject keys are
            // case-sensitive, so callers must use the exact spelling for each action.
            var shareId= (obj["Id"] == null) ? -1 :(Convert.ToInt32(obj["Id"]));
            if (shareId == -1)
            {
                response.Meta.ErrorCode = ErrorCode.ParameterError.GetHashCode().ToString();
                response.Meta.ErrorMsg = ErrorCode.ParameterError.GetDescriptionFromEnumValue();
                response.Body = false;
                return response;
            }
            // Looks up a share record, not a share. The page view is tied to it together with the
            // client address and the "Device" value, which becomes an empty string when absent.
            var share = Ioc.Kernel.Get<IShareRecordRepository>().First(s => s.Id == shareId);

            var page = new PageRecord(share, clientIpAddress, obj["Device"] == null ? string.Empty:Convert.ToString(obj["Device"]));
            Ioc.Kernel.Get<ShareProcessor>().AddPageRecord(page);
            response.Meta.ErrorCode = ErrorCode.Successful.GetHashCode().ToString();
            response.Meta.ErrorMsg = ErrorCode.Successful.GetDescriptionFromEnumValue();
            response.Body = true;
            return response;
        }
    }
}
