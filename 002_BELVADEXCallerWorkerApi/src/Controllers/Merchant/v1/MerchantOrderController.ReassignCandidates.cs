/*
 * Lists a merchant's other active workers who could take over an order already assigned to one of
 * its workers. The request's loosely typed fields are checked in order (token, OrderId,
 * ServiceTypeId, IsEnablePaging), and the first failure returns at once with its code and message
 * in Meta. Otherwise it loads the order, the merchant and the merchant's eligible workers, keeps
 * those passing CheckService, optionally pages them, and returns them as MerchantWorkerInfo items.
 * Any exception is logged and reported as an internal server error.
 */
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.Framework;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        public async System.Threading.Tasks.Task<BaseResponse<MerchantWorkerListResponse>> PostAsync(dynamic obj)
        {
            BaseResponse<MerchantWorkerListResponse> result = new BaseResponse<MerchantWorkerListResponse>();
            // A null body is answered at once; the shared meta is not built yet, so a separate
            // Meta is assigned here.
            if (obj == null)
            {
                result.Meta = new Meta
                {
                    ErrorCode = ErrorCode.惟I_API_PARAMS_ERROR.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.惟I_API_PARAMS_ERROR)
                };
                return result;
            }
            dynamic parameter = obj;
            // meta starts as success and is changed by each failing check, or by VerifyToken
            // through its ref parameter.
            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS)
            };
            try
            {
                #region 参数验证

                // The null-conditional ToString turns an absent field into null instead of
                // throwing, so all parsing works on strings.
                string token = parameter.Token?.ToString();
                string orderIdStr = parameter.OrderId?.ToString();
                string serviceTypeIdStr = parameter.ServiceTypeId?.ToString();
                string isEnablePagingStr = parameter.IsEnablePaging?.ToString();
                string pageIndexStr = parameter.PageIndex?.ToString();
                string pageSizeStr = parameter.PageSize?.ToString();
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.INVALID_TOKEN.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.INVALID_TOKEN);
                    result.Meta = meta;
                    return result;
                }
                // On a null result, whatever VerifyToken wrote into meta is returned unchanged.
                var validToken = new Helper().VerifyToken(token, ref meta);
                if (validToken == null)
                {
                    result.Meta = meta;
                    return result;
                }
                Guid orderId;
                if (string.IsNullOrWhiteSpace(orderIdStr) || !Guid.TryParse(orderIdStr, out orderId))
                {
                    meta.ErrorCode = ErrorCode.惟I_API_PARAMS_ERROR.GetHashCode().ToString();
                    meta.ErrorMsg = "OrderId不正确";
                    result.Meta = meta;
                    return result;
                }
                int serviceTypeId;
                if (string.IsNullOrWhiteSpace(serviceTypeIdStr))
                {
                    meta.ErrorCode = ErrorCode.惟I_API_PARAMS_ERROR.GetHashCode().ToString();
                    meta.ErrorMsg = $"{nameof(parameter.ServiceTypeId)}不能为空";
                    result.Meta = meta;
                    return result;
                }
                else if (!int.TryParse(serviceTypeIdStr, out serviceTypeId))
                {
                    meta.ErrorCode = ErrorCode.惟I_API_PARAMS_ERROR.GetHashCode().ToString();
                    meta.ErrorMsg = $"{nameof(parameter.ServiceTypeId)}:{serviceTypeIdStr},必须为数字";
                    result.Meta = meta;
                    return result;
                }
                // Only a missing or empty value is rejected here; below, only the exact string "1"
                // enables paging, so "true" or "0" both mean no paging.
                if (string.IsNullOrEmpty(isEnablePagingStr))
                {
                    meta.ErrorCode = ErrorCode.惟I_API_PARAMS_ERROR.GetHashCode().ToString();
                    meta.ErrorMsg = $"{nameof(parameter.IsEnablePaging)}不能为空";
                    result.Meta = meta;
                    return result;
                }
                bool isEnablePaging = isEnablePagingStr == "1";
                #endregion

                MerchantWorkerListResponse body = new MerchantWorkerListResponse();
                // The order must name this user as its merchant provider and already have an
                // assigned worker; the worker query later reads AssignedToWorker.Value and relies
                // on this HasValue condition.
                var order = (await Ioc.Kernel.Get<IServiceOrderRepository>().All.FirstOrDefaultAsync(x => x.Id == orderId && x.ServiceProviderId == validToken.UserId && x.ServiceProviderType == UserTypeEnum.MERCHANT && x.AssignedToWorker.HasValue));
                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.订单信息不存在.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.订单信息不存在);
                    result.Meta = meta;
                    return result;
                }
                // The merchant is found by the token's user id, skipping deleted rows, to get the
                // Id that workers are keyed on.
                var merchantDbv = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == validToken.UserId);
                if (merchantDbv == null)
                {
                    meta.ErrorCode = ErrorCode.找不到商户信息.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.找不到商户信息);
                    result.Meta = meta;
                    return result;
                }
                //获取商户员工
                var workers = await Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.HeadPortrait).Include(x => x.Services).Include(x => x.LifePictures).Include(x => x.WorkPictures).Include(x => x.IdentityCardPicture).Where(x => !x.IsDelete && x.MerchantId == merchantDbv.Id && x.Status == 1 && x.UserId != order.AssignedToWorker.Value).OrderByDescending(x => x.CreateTime).ToListAsync();
                List<DomainModel.Aggregate.Worker> list;
                list = workers;
                // The query above loads the merchant's non-deleted workers with Status 1, minus
                // the order's current assignee, newest first. CheckService then filters them in
                // memory, so the paging below counts only workers that pass it.
                list = list.Where(x => CheckService(x, serviceTypeId)).ToList();
                if (isEnablePaging)
                {
                    int pageIndex = 1;
                    // An absent or unparsable PageIndex falls back to 1 and PageSize to 10.
                    // Example: PageIndex 3 with PageSize 10 skips 20 and takes the next 10, while
                    // PageIndex 0 gives a skip of -10, which LINQ to Objects treats as zero.
                    if (string.IsNullOrEmpty(pageIndexStr) || !int.TryParse(pageIndexStr, out pageIndex)) pageIndex = 1;
                    int pageSize = 10;
                    if (string.IsNullOrEmpty(pageSizeStr) || !int.TryParse(pageSizeStr, out pageSize)) pageSize = 10;
                    list = list.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                }
                if (list != null && list.Any())
                {
                    foreach (var item in list)
                    {
                        body.Workers.Add(new MerchantWorkerInfo(item));
                    }
                }
                // Body is set only when every step succeeds; after an exception it stays unset and
                // only Meta carries the error.
                result.Body = body;
            }
            catch (Exception ex)
            {
                // The exception is logged and meta's success values are overwritten with the
                // internal server error code.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.INTERNAL_SERVER_ERROR.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.INTERNAL_SERVER_ERROR);
            }
            result.Meta = meta;
            return result;
        }
    }
}
