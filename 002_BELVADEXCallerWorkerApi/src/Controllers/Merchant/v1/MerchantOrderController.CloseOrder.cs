/*
 * Closes a merchant's order by reading Token and OrderId from a JSON body, checking the token,
 * loading the merchant tied to the token's user, finding that merchant's order and passing it to
 * ServiceOrderProcessor.MerchantDelete. Each failed check writes an error code and message into a
 * Meta object and returns at once. An exception thrown inside the try block is logged and reported
 * as ErrorCode.Exception. The response carries only Meta and never any data.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using WebApiCommon;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Data;
using System.Threading.Tasks;
using System.Data.Entity;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    ///     订单
    /// </summary>
    public partial class MerchantOrderController : ApiController
    {
        #region 关闭订单

        /// <summary>
        ///     关闭订单
        /// </summary>
        public async Task<BaseResponse<object>> PostCloseOrder([FromBody] JObject obj)
        {
            var response = new BaseResponse<object>();
            // A missing body is rejected before token or order checks run.
            if (obj == null)
            {
                // Error codes are sent as the enum value's hash code turned into text.
                response.Meta = new Meta
                {
                    ErrorCode = ErrorCode.ParameterCannotBeNull.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParameterCannotBeNull)
                };
                return response;
            }

            // Read through dynamic, a property missing from the JSON comes back as null, so the
            // null-conditional ToString below yields null rather than throwing.
            dynamic json = obj;
            // Meta starts as Success and is returned unchanged when every check and the close
            // succeed.
            var meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {
                string token = json.Token?.ToString();
                string orderId = json.OrderId?.ToString();
                //验证token
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.TokenIsNull.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenIsNull);
                    response.Meta = meta;
                    return response;
                }
                // VerifyToken gets meta by ref so it can write its own error code; a null result
                // means the token was rejected and meta already explains why.
                var token2 = new Helper().VerifyToken(token, ref meta);
                if (token2 == null)
                {
                    response.Meta = meta;
                    return response;
                }

                if (string.IsNullOrWhiteSpace(orderId))
                {
                    meta.ErrorCode = ErrorCode.ParameterCannotBeNull.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "OrderId");
                    response.Meta = meta;
                    return response;
                }

                // A malformed OrderId makes the Guid constructor throw, so it ends in the catch
                // below and is reported as Exception, not as a parameter error.
                var id = new Guid(orderId);

                //获取商户
                var merchant =
                await Ioc.Kernel.Get<IMerchantRepository>().All
                .Include(x => x.User)
                .FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token2.UserId);
                // Only a merchant that is not deleted and belongs to the token's user counts;
                // otherwise the request stops here.
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.OrderServiceProIsNull.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.OrderServiceProIsNull);
                    response.Meta = meta;
                    return response;
                }
                // The Where clause limits the search to orders whose provider is this merchant
                // with type Merchant, so another merchant's order id gives OrderIsNotExist. The
                // Include calls load the related records together with the order.
                var serviceorder =
                await Ioc.Kernel.Get<IServiceOrderRepository>().All
                    .Include(o => o.Agent)
                    .Include(o => o.Client)
                    .Include(o => o.Coupon)
                    .Include(o => o.Evaluation)
                    .Include(o => o.PaymentRecord)
                    .Include(o => o.Refunds)
                    .Include(o => o.Notes)
                    .Include(o => o.ServiceType)
                    .Include(o => o.Pictures)
                    .Include(o => o.OperatingRecords)
                    .Where(x => x.ServiceProviderId == merchant.UserId && x.ServiceProviderType == UserTypeEnum.Merchant)
                    .FirstOrDefaultAsync(x => x.Id == id);
                if (serviceorder == null)
                {
                    meta.ErrorCode = ErrorCode.OrderIsNotExist.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.OrderIsNotExist);
                    response.Meta = meta;
                    return response;
                }

                // The close is done by MerchantDelete; on failure its own error code and message
                // are passed back to the caller.
                var actionResult =
                Ioc.Kernel.Get<ServiceOrderProcessor>().MerchantDelete(serviceorder, merchant);
                if (!actionResult.IsSuccess)
                {
                    meta.ErrorCode = actionResult.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = actionResult.Message;
                    response.Meta = meta;
                    return response;
                }

            }
            catch (Exception e)
            {
                // The full exception goes to the log, while the client only sees the generic
                // Exception code.
                LoggerHelper.Error(e.Message, e);
                meta.ErrorCode = ErrorCode.Exception.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Exception);
            }
            // Success, and the exception path, both reach this point.
            response.Meta = meta;
            return response;
        }

        #endregion
    }
}
