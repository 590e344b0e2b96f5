/*
 * Serves evaluation data to worker clients over Web API and resolves repositories from the shared
 * Ioc kernel on each call. One action turns a token into a user id and returns that user's
 * evaluations a page at a time, along with the total count. The other looks up a single evaluation
 * by id. Both wrap results in BaseResponse, whose Meta carries a code and description taken from
 * the ErrorCode enum.
 */
using DomainModel.Enum;
using DomainModel.Repository;
using Hangfire;
using Newtonsoft.Json.Linq;
using Ninject;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Evaluation;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    public class WorkerEvaluationController : ApiController
    {
        /// <summary>
        /// 根据用户TOKEN获取到该用户收到的评论集合
        /// </summary>
        [HttpPost, HttpGet]
        public BaseResponse<EvaluationListResponse> GetEvaluationList(JObject obj)
        {
            BaseResponse<EvaluationListResponse> response = new BaseResponse<EvaluationListResponse>();

            // The token string is resolved to a stored token whose UserId selects the evaluations;
            // when this lookup gives null, the parameter-error reply below is returned.
            IToken token = Ioc.Kernel.Get<ITokenRepository>().First(obj.GetValue("Token").ToString());

            if (token == null || obj["PageIndex"] == null || obj["PageSize"] == null)
            {
                response.Meta.ErrorCode = DomainModel.Enum.ErrorCode.ParameterError.GetHashCode().ToString();
                response.Meta.ErrorMsg = DomainModel.Enum.ErrorCode.ParameterError.GetDescriptionFromEnumValue();
                return response;
            }
            int PageIndex = Convert.ToInt32(obj["PageIndex"]);
            var PageSize = Convert.ToInt32(obj["PageSize"]);
            var ownerId = token.UserId;
            // Every one of the owner's evaluations is loaded into memory with its pictures, newest
            // first, so Count below is the full total and paging is done on this list.
            var query = Ioc.Kernel.Get<IEvaluationRepository>().All.Include(a => a.Pictures).Where(o => o.OwnerId == ownerId).OrderByDescending(a => a.CreateTime).ToList();

             // PageIndex is 1-based: PageIndex 2 with PageSize 10 skips 10 and takes items 11 to
             // 20, and a page past the end yields an empty list.
             EvaluationListResponse p = new EvaluationListResponse(query.Skip((PageIndex - 1) * PageSize).Take(PageSize).ToList());
            p.Count = query.Count.ToString();

            response.Meta.ErrorCode = DomainModel.Enum.ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = DomainModel.Enum.ErrorCode.Success.GetDescriptionFromEnumValue();
            response.Body = p;
            return response;
        }
    
     
        /// <summary>
        /// 根据ID获取评论详细信息
        /// </summary>
        [HttpPost, HttpGet]
        public BaseResponse<Evaluation> GetEvaluation(JObject obj)
        {
            Meta meta = new Meta();
            // A missing ID becomes -1 and is still passed to the lookup.
            var ID = obj["ID"] == null ? -1 :Convert.ToInt32(obj["ID"]);
            var entity = Ioc.Kernel.Get<IEvaluationRepository>().First(o => o.Id == ID);
            var p = new Evaluation(entity);
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            return new BaseResponse<Evaluation>() { Meta = meta, Body = p};

        }
    }

   }
