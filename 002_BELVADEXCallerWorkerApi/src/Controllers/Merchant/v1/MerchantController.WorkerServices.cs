/*
 * Two merchant-facing worker actions share one flow: read fields from a posted JObject through
 * dynamic access, check the token with Helper.VerifyToken, find the non-deleted merchant for the
 * token's user, then load a non-deleted worker that belongs to that merchant. GetWorkerInfo
 * returns that worker with its pictures and services loaded. PostNewService adds a WorkerService
 * row for each requested category the worker lacks, inside a transaction. Both report outcome
 * through a Meta that starts as Success and is overwritten by the first failing check; exceptions
 * are logged and turned into ExceptionError rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Net.Http;
using System.Web.Http;
using System.ComponentModel.DataAnnotations;
using WebApiCommon;
using Dul;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.DI;
using Ninject;
using Newtonsoft.Json;
using DomainModel.Enum;
using DomainModel.Aggregate;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;
using BELVADEX.Caller.Data;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    using Models = BELVADEX.Caller.WorkerApi.Models.Merchants;

    /// <summary>
    /// 商户接口
    /// </summary>
    public partial class MerchantController : ApiController
    {
        #region 获取商户师傅信息
        /// <summary>
        /// 获取商户师傅信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public async System.Threading.Tasks.Task<BaseResponse<Models.MerchantWorkerInfo>> GetWorkerInfo(JObject obj)
        {
            // Body stays unset on every early return, so callers must read Meta.ErrorCode before
            // Body.
            BaseResponse<Models.MerchantWorkerInfo> result = new BaseResponse<Models.MerchantWorkerInfo>();
            if (obj == null)
            {
                // GetHashCode on an enum yields its underlying integer, so ErrorCode carries the
                // numeric enum value as a string.
                result.Meta = new Meta() { ErrorCode = ErrorCode.IllegalParameter.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.IllegalParameter) };

                return result;
            }
            dynamic _json = obj;
            // The same meta is passed by reference to VerifyToken and may be rewritten there,
            // which is why it is built before the checks.
            Meta meta = new Meta() { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };
            try
            {
                // Reading a missing property from the dynamic JObject yields null, so an absent
                // Token ends up as TokenError below.
                string token = _json.Token?.ToString();
                string workerId = _json.WorkerId?.ToString();

                #region  数据校验
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.TokenError.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenError);
                    result.Meta = meta;
                    return result;
                }

                // On a null result, the code returns meta exactly as VerifyToken left it rather
                // than setting an error itself.
                var _token = new Helper().VerifyToken(token, ref meta);
                if (_token == null)
                {
                    result.Meta = meta;
                    return result;
                }

                if (string.IsNullOrEmpty(workerId))
                {
                    meta.ErrorCode = ErrorCode.IllegalParameter.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "WorkerId");
                    result.Meta = meta;
                    return result;
                }
                int id;
                // For example "12" parses to 12, while "12a", "" or a value beyond Int32 range is
                // rejected with a must-be-numeric message.
                if (!int.TryParse(workerId, out id))
                {
                    meta.ErrorCode = ErrorCode.IllegalParameter.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}必须为数字", "WorkerId");
                    result.Meta = meta;
                    return result;
                }

                // The merchant is found through the token's UserId, not a posted id, so a caller
                // can only act for its own merchant.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => x.IsDelete == false && x.UserId == _token.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.NotMerchantUser.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NotMerchantUser);
                    result.Meta = meta;
                    return result;
                }

                // The Includes load the picture and service navigations that the
                // MerchantWorkerInfo constructor reads. Filtering on MerchantId means a worker of
                // another merchant gets the same NoibelungenWorker answer as a missing one.
                var worker = await Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.HeadPortrait).Include(x => x.Services).Include(x => x.LifePictures).Include(x => x.WorkPictures).Include(x => x.IdentityCardPicture).FirstOrDefaultAsync(x => x.IsDelete == false && x.MerchantId == merchant.Id && x.Id == id);
                if (worker == null)
                {
                    meta.ErrorCode = ErrorCode.NoibelungenWorker.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NoibelungenWorker);
                    result.Meta = meta;
                    return result;
                }

                result.Body = new Models.MerchantWorkerInfo(worker);
                #endregion

            }
            catch (Exception exp)
            {
                // Only the message and exception are logged; Body was not yet set, since
                // assignment is the last step of the try.
                LoggerHelper.Error(exp.Message, exp);
                meta.ErrorCode = ErrorCode.ExceptionError.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ExceptionError);
            }

            result.Meta = meta;

            return result;
        }
        #endregion

        #region 添加新服务
        /// <summary>
        /// 添加新服务
        /// </summary>
        /// <param name="obj"></param>
        public async System.Threading.Tasks.Task<BaseResponse<Models.NewServiceInfo>> PostNewService(JObject obj)
        {
            BaseResponse<Models.NewServiceInfo> result = new Models.NewServiceInfo().New<BaseResponse<Models.NewServiceInfo>>();
            if (obj == null)
            {
                result.Meta = new Meta() { ErrorCode = ErrorCode.IllegalRequest.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.IllegalRequest) };

                return result;
            }
            dynamic _json = obj;
            Meta meta = new Meta() { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };
            try
            {
                #region token校验
                string token = _json.Token == null ? null : _json.Token.ToString();

                //token非空校验
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.TokenError.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenError);

                    result.Meta = meta;
                    return result;
                }

                var _token = new Helper().VerifyToken(token, ref meta);

                if (_token == null)
                {
                    result.Meta = meta;
                    return result;
                }
                #endregion

                #region 参数校验
                string _workerId;
                // Only presence is checked here; a non-numeric WorkerId passes and is rejected
                // later by the TryParse at 194.
                if (_json.WorkerId == null)
                {
                    meta.ErrorCode = ErrorCode.IllegalParameter.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "WorkerId");
                    result.Meta = meta;
                    return result;
                }
                else
                {
                    _workerId = _json.WorkerId.ToString();
                }

                List<int> _serviceCategoryIds = null;
                try
                {
                    // A JSON array such as [3,5] becomes a list of ints. A missing field makes the
                    // dynamic ToString call throw, and a malformed value makes deserialization
                    // throw; both land in the catch and report a format error.
                    _serviceCategoryIds = JsonConvert.DeserializeObject<List<int>>(_json.ServiceCategoryIds.ToString());
                }
                catch 
                {
                    meta.ErrorCode = ErrorCode.IllegalParameter.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不合法,格式错误", "ServiceCategoryIds");
                    result.Meta = meta;
                    return result;
                }

                #endregion

                int id;
                // This check runs after ServiceCategoryIds is parsed, so a bad category list is
                // reported before a bad WorkerId.
                if (!int.TryParse(_workerId, out id))
                {
                    meta.ErrorCode = ErrorCode.IllegalParameter.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}必须为数字", "WorkerId");
                    result.Meta = meta;
                    return result;
                }

                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => x.IsDelete == false && x.UserId == _token.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.NotMerchantUser.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NotMerchantUser);
                    result.Meta = meta;
                    return result;
                }

                // Only Services is included because it is the one navigation the duplicate check
                // and the response need.
                var worker = await Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.Services).FirstOrDefaultAsync(x => x.IsDelete == false && x.MerchantId == merchant.Id && x.Id == id);
                if (worker == null)
                {
                    meta.ErrorCode = ErrorCode.NoibelungenWorker.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NoibelungenWorker);
                    result.Meta = meta;
                    return result;
                }


                using (SPTRANSACTION transaction = new Helper().Begin())
                {
                    try
                    {
                        // Worked case: existing categories {5}, request [3,5,3] adds one row for
                        // 3; the second 3 is skipped because the row was added to worker.Services
                        // at 236. An empty list inserts nothing but still commits and returns the
                        // worker.
                        foreach (var item in _serviceCategoryIds)
                        {
                            var service = worker.Services.FirstOrDefault(x2 => x2.CategoryId == item);
                            if (service == null)
                            {
                                //师傅当前服务列表中没有，创建
                                var new_service = new WorkerService(item, worker.Id);

                                transaction.Context.WorkerService.Add(new_service);
                                // Each insert is saved at once, but still inside the open
                                // transaction, so nothing persists unless Commit at 241 is
                                // reached.
                                transaction.Context.SaveChanges();

                                // Adding to the in-memory collection is what lets repeated ids in
                                // the same request match at 227, and makes the response include
                                // the new services.
                                worker.Services.Add(new_service);
                            }
                        }

                        transaction.Context.SaveChanges();
                        transaction.Commit();
                        result.Body = new Models.NewServiceInfo(worker);
                    }
                    catch (Exception exp)
                    {
                        // Rollback discards every insert made in this request; the rethrow hands
                        // the exception to the outer catch, which logs it and reports
                        // ExceptionError.
                        transaction.Rollback();
                        throw exp;
                    }
                }
            }
            catch (Exception exp)
            {
                LoggerHelper.Error(exp.Message, exp);
                meta.ErrorCode = ErrorCode.ExceptionError.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ExceptionError);
            }

            // Meta is assigned here for both the success path and the exception path, since
            // neither returns earlier.
            result.Meta = meta;

            return result;
        }

        #endregion
    }
}
