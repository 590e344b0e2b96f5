/*
 * Exposes a PUT endpoint that lets a merchant attach a text note to one of its own service orders.
 * The JSON body is read field by field. Each failure fills a shared Meta with an error code and
 * message and returns early. The checks run in order: body present, token present and verified,
 * order id present, note present, merchant found, order found. Only then is a Note built and
 * handed to ServiceOrderProcessor.MakeNotes. The response never carries data; the outcome is
 * reported only through its Meta.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json.Linq;
using Ninject;
using System;
using System.CodeDom.Compiler;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.WorkerApi.Models.Order;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    [RoutePrefix("merchant/workerapi/v1/order")]
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// Expects a JSON body with Token, OrderId and NoteContent, and answers with a BaseResponse
        /// whose Meta reports success or the first failed check.
        /// </summary>
        [Route("notes/make")]
        [HttpPut]
        public async Task<BaseResponse<object>> MakeNotesAsync(JObject obj)
        {
            BaseResponse<object> response = new BaseResponse<object>();
            if (obj == null)
            {
                response.Meta = new Meta { ErrorCode = ErrorCode.DataNull.GetHashCode().ToString(), ErrorMsg = ErrorCode.DataNull.GetDescriptionFromEnumValue() };
                return response;
            }
            // On a dynamic JObject a missing property comes back null, so the ?. below turns
            // absent fields into null strings that the whitespace checks then reject.
            dynamic info = obj;
            // Meta starts as Success; each failure branch overwrites it, and the success path
            // returns it untouched.
            Meta meta = new Meta { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue() };
            try
            {
                string token = info.Token?.ToString();
                string orderId = info.OrderId?.ToString();
                string note = info.NoteContent?.ToString();
                if (string.IsNullOrWhiteSpace(token))
                {
                    meta.ErrorCode = ErrorCode.TokenNotNull.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.TokenNotNull.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // Meta is passed by ref, so when verification returns null, whatever VerifyToken
                // wrote into meta is what the caller receives.
                var userToken = new Helper().VerifyToken(token, ref meta);

                if (userToken == null)
                {
                    response.Meta = meta;
                    return response;
                }
                if (string.IsNullOrWhiteSpace(orderId))
                {
                    meta.ErrorCode = ErrorCode.DataNull.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "OrderId");
                    response.Meta = meta;
                    return response;
                }
                if (string.IsNullOrWhiteSpace(note))
                {
                    meta.ErrorCode = ErrorCode.DataNull.GetHashCode().ToString();
                    meta.ErrorMsg = "NoteContent不能为空";
                    response.Meta = meta;
                    return response;
                }
                // A malformed OrderId throws a FormatException here, which the catch reports as
                // SystemError rather than DataNull.
                var id = new Guid(orderId);
                // The merchant must be non-deleted and belong to the token's user; User is loaded
                // because the new Note is built from it.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.User).FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == userToken.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.UserNotExist.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.UserNotExist.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // Filtering on ServiceProviderId and ServiceProviderType means another merchant's
                // order id gets the same YouHaveNoOrder answer as an id that does not exist. The
                // includes load the order's related data before the processor sees it.
                var order = await Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent).Include(o => o.Client).Include(o => o.Coupon)
                    .Include(o => o.Evaluation).Include(o => o.PaymentRecord).Include(o => o.Refunds).Include(o => o.Notes).Include(o => o.ServiceType).Include(o => o.Pictures).Include(o => o.OperatingRecords)
                    .Where(x => x.ServiceProviderId == merchant.UserId && x.ServiceProviderType == UserTypeEnum.Merchant)
                    .FirstOrDefaultAsync(x => x.Id == id);
                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.YouHaveNoOrder.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.YouHaveNoOrder.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                var make = new Note(note, merchant.User);
                // A failure from the processor is passed through with its own error code and
                // message.
                var result = Ioc.Kernel.Get<ServiceOrderProcessor>().MakeNotes(order, make);
                if (!result.IsSuccess)
                {
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                    response.Meta = meta;
                    return response;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the Guid parse or the database, is logged and
                // replaces the meta with SystemError.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.SystemError.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.SystemError.GetDescriptionFromEnumValue();
            }
            // On success, meta still holds the Success code set before the try.
            response.Meta = meta;
            return response;
        }
    }
}
