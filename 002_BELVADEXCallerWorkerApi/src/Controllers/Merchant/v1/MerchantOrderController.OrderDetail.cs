/*
 * Returns the detail of one order to the merchant who holds the token. It reads Token and OrderId
 * from a dynamic body, verifies the token, and checks that the user is a merchant able to take
 * orders. It then loads the order the user provides as a Merchant, with its related data, and
 * reloads its refund forms. It finds the service property for the order's service type and builds
 * one MerchantOrderResponse, shaped by the client's version header. A single Meta object collects
 * the outcome of every step and is attached to the response on each return.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.DI;
using DomainModel.Enum;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using System.Web;
using DomainModel.Aggregate.NewServiceAggregate;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Repository.NewService;
using DomainModel.Aggregate;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Repository;
using Newtonsoft.Json;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {

        /// <summary>
        /// Though named like a list action, this returns a single order: Body is one
        /// MerchantOrderResponse built from the order, its service property and the parsed client
        /// version.
        /// </summary>
        [HttpPost]
        public async Task<BaseResponse<MerchantOrderResponse>> GetOrderListAsync(dynamic request)
        {
            BaseResponse<MerchantOrderResponse> response = new BaseResponse<MerchantOrderResponse>();


            // A null body returns ParamsFormatError before meta exists, and Body stays unset.
            if (request == null)
            {
                response.Meta = new Meta()
                {
                    ErrorCode = ErrorCode.ParamsFormatError.GetHashCode().ToString(),
                    ErrorMsg = ErrorCode.ParamsFormatError.GetDescriptionFromEnumValue()
                };
                return response;
            }

            dynamic data = request;

            // meta must start in the success state, because the final return copies it as it
            // stands when no step has changed it.
            Meta meta = new Meta() { ErrorCode = ErrorCode.success.GetHashCode().ToString(), ErrorMsg = ErrorCode.success.GetDescriptionFromEnumValue() };

            try
            {
                string token = data.Token?.ToString();
                string strOrderId = data.OrderId?.ToString(); //数据库存的guid 

                #region check token
                // A missing token is reported as TokeNotEmpty, separately from the verification
                // errors that VerifyToken writes.
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.TokeNotEmpty.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.TokeNotEmpty.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }

                // On failure VerifyToken writes its reason into meta and returns null; that meta
                // is returned unchanged.
                IToken orderToken = new Helper().VerifyToken(token, ref meta);
                if (orderToken == null)
                {
                    response.Meta = meta;//返回验证信息
                    return response;
                }

                if (string.IsNullOrWhiteSpace(strOrderId))
                {
                    meta.ErrorCode = ErrorCode.ParamsFormatError.GetHashCode().ToString();
                    // nameof on the dynamic member access yields the plain text "OrderId", so the
                    // message reads "OrderId不能为空".
                    meta.ErrorMsg = $"{nameof(data.OrderId)}不能为空";
                    response.Meta = meta;
                    return response;
                }
                #endregion

                string version = WebApiCommon.HeaderHelper.GetHeaderValue(HttpContext.Current, "zjsh_version");

                // Dots are stripped and the digits read as one number, so header "1.2.3" gives
                // 123; with no header the view defaults to 100. A non-numeric header throws, which
                // lands in the catch below.
                int ver = string.IsNullOrEmpty(version) ? 100 : int.Parse(version.Replace(".", ""));

                // The merchant must not be deleted, must be enabled, must allow order acceptance
                // and must have AllowAcceptOrder status. Failing any of these returns
                // PropertyIdNotExist before the order is looked up.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.Services)
                    .FirstOrDefaultAsync(x => !x.IsDelete && x.IsEnable && x.AllowAcceptOrder && x.Status == MerchantStatus.AllowAcceptOrder && x.UserId == orderToken.UserId);

                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.PropertyIdNotExist.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.PropertyIdNotExist.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }

                // A malformed OrderId throws FormatException here and is reported through the
                // catch as the generic service error, not as a parameter error.
                var orderId = new Guid(strOrderId);

                // Ownership is checked against the token's user id as a Merchant provider. An
                // existing order that belongs to someone else therefore returns OrderNotExist,
                // just like an unknown id.
                var order = await Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent)
                    .Include(o => o.Client).Include(o => o.Coupon).Include(o => o.Evaluation)
                    .Include(o => o.PaymentRecord).Include(o => o.PaymentRecord.Payments).Include(o => o.Refunds)
                    .Include(o => o.Notes).Include(o => o.ServiceType).Include(o => o.Pictures)
                    .Include(o => o.OperatingRecords)
                    .Where(x => x.ServiceProviderId == orderToken.UserId && x.ServiceProviderType == UserTypeEnum.Merchant)
                    .FirstOrDefaultAsync(x => x.Id == orderId);


                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.OrderNotExist.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.OrderNotExist.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }

                // Refunds are reloaded by a separate query keyed on the order id, replacing
                // whatever the Include above attached.
                order.Refunds = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>().Find(x => x.Order.Id == order.Id).ToList();

                // This check and the missing-property check below return the same code and
                // message, so a client cannot tell the two cases apart.
                if (order.ServiceType == null)
                {
                    meta.ErrorCode = ErrorCode.SezureServeUnknownException.GetHashCode().ToString();
                    meta.ErrorMsg = "订单服务品类不存在";
                    response.Meta = meta;
                    return response;
                }

                // Only the first non-deleted property for the service type is used. No ordering is
                // applied, so if several exist, the query does not fix which one is returned.
                var sp = Ioc.Kernel.Get<IServicePropertyRepository>().All.Include(x => x.ServiceProduct).Include(x => x.ServicePropertyPrices)
                    .FirstOrDefault(x => !x.IsDelete && x.ServiceTypeId == order.ServiceType.Id);

                if (sp == null)
                {
                    meta.ErrorCode = ErrorCode.SezureServeUnknownException.GetHashCode().ToString();
                    meta.ErrorMsg = "订单服务品类不存在";
                    response.Meta = meta;
                    return response;
                }

                // Body is set only on this path, so every early return and the catch below leave
                // it null.
                response.Body = new MerchantOrderResponse(order, sp, ver);
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                // Every exception maps to this code, including a non-numeric version header and a
                // malformed OrderId, so parameter problems reach the client as service errors.
                meta.ErrorCode = ErrorCode.SezureServeUnknownException.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.SezureServeUnknownException.GetDescriptionFromEnumValue();
            }

            // Reached both on success and after an exception, so meta holds either success or the
            // logged error code.
            response.Meta = meta;
            return response;
        }



    }
}
