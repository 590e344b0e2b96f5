/*
 * Returns the workers a merchant can dispatch to a given order. The merchant and project come from
 * the current token, and the order supplies the service type used to filter the merchant's workers
 * before each is mapped to a response item. Any exception is logged and turned into a failure
 * response instead of propagating.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        public async Task<BaseResponse<MerchantWorkerListResponse>> GetDispatchWorkerList(Guid orderId)
        {
            JObject obj = null;
            Meta meta = null;

            try
            {
                var token = TokenProvider.GetToken;

                var merchant = await _merchantRepository.GetAsync(token.CurrentUser.Id);
                var order = await _serviceOrderRepository.GetAsync(orderId);
                // The enum is cast once, outside the lambda, so the predicate compares each
                // service against a plain number.
                var serviceTypeId = (int)order.ServiceTypeId;
                // A worker is kept only if at least one of its non-deleted services matches the
                // order's type; a worker whose matching services are all deleted is left out.
                var workerList = await _merchantRepository.GetWorkersAsync(merchant.Id, token.CurrentProject.Id, x =>
                    x.Services.Any(a => !a.IsDelete && a.ServiceTypeId == serviceTypeId)
                );
                var workers = new List<MerchantWorkerListResponse>();

                foreach (var worker in workerList)
                {
                    // TotalCost is always 0 here, and a null head image becomes an empty string.
                    workers.Add(new MerchantWorkerListResponse
                    {
                        Id = worker.Id,
                        User = worker.User.Name,
                        WorkerName = worker.User.DisplayName,
                        Mobile = worker.User.Mobile,
                        LastLoginTime = worker.User.LastLoginTime,
                        ServiceStatus = worker.CurrentStatus.ToString(),
                        ServicePrice = worker.ServicePrice,
                        CreditPoints = worker.CreditPoints,
                        City = worker.City,
                        TotalCost = 0,
                        HeadImgUrl = worker.HeadImgUrl ?? ""
                    });
                }

                meta = MetaProvider.Ok("操作成功");
                return new BaseResponse<MerchantWorkerListResponse>(workers)
                {
                    Meta = meta
                };
            }
            catch (System.Exception ex)
            {
                LogHelper.Error(LogClientInfo.DefaultClientMessage(), "获取派单工人列表失败", ex);
            }
            // Reached only after an exception, because the try block returns on success; obj is
            // still null, so the response carries no list.
            meta = MetaProvider.Other("获取派单工人列表失败");
            return new BaseResponse<MerchantWorkerListResponse>(obj, meta);
        }
    }
}
