/*
 * Lets a merchant accept one of its service orders over the Web API. The JSON body must carry a
 * Token and an OrderId. The token is verified, the caller's merchant record and the matching order
 * are loaded, and ServiceOrderProcessor.AcceptEx performs the state change. On success a
 * notification job is queued, Taolife orders may have their remote status pushed through timer,
 * and JD, JD2, JDHK and TSB orders get a third-party receipt job. Every outcome is reported
 * through Meta in the BaseResponse, no Data is set, and any thrown exception becomes OtherError.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        //商家接单
        public async Task<BaseResponse<object>> AcceptOrder(JObject obj)
        {
            BaseResponse<object> customRespmessage = new BaseResponse<object>();

            if (obj == null)
            {
                // A missing body is answered before the try block, so it never reaches the
                // exception logging.
                customRespmessage.Meta = new Meta() { ErrorCode = ErrorCode.ParamterIsNull.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParamterIsNull) };
                return customRespmessage;
            }

            dynamic obj2 = obj;
            // Meta starts as Success and each failure branch overwrites it; if none fires, it is
            // returned unchanged at the end.
            Meta meta = new Meta() { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };

            try
            {
                // The null-conditional ToString leaves the string null when the property is
                // absent, which the whitespace checks below treat as empty.
                string strToken = obj2.Token?.ToString();
                string strOrderId = obj2.OrderId?.ToString();
                if (string.IsNullOrWhiteSpace(strToken)) { meta.ErrorCode = ErrorCode.TokenIsNull.GetHashCode().ToString(); meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenIsNull); customRespmessage.Meta = meta; return customRespmessage; }
                // VerifyToken fills meta itself with the failure reason, so only the response
                // needs setting here.
                var token = new Helper().VerifyToken(strToken, ref meta); if (token == null) { customRespmessage.Meta = meta; return customRespmessage; }
                if (string.IsNullOrWhiteSpace(strOrderId)) { meta.ErrorCode = ErrorCode.ParamterIsNull.GetHashCode().ToString(); meta.ErrorMsg = $"{"OrderId"}不能为空"; customRespmessage.Meta = meta; return customRespmessage; }
                // A value that is not a GUID throws FormatException here and is reported through
                // the catch block as OtherError.
                var id = new Guid(strOrderId);
                DomainModel.Aggregate.Merchant merchant = null;
                // The merchant is matched by the token's user id and must not be soft-deleted.
                merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);
                if (merchant == null) { meta.ErrorCode = ErrorCode.CanNotGetMerchant.GetHashCode().ToString(); meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.CanNotGetMerchant); customRespmessage.Meta = meta; return customRespmessage; }
                // A merchant whose AllowAcceptOrder is false is rejected with the
                // MerchantAddressNotSet code.
                if (!merchant.AllowAcceptOrder) { meta.ErrorCode = ErrorCode.MerchantAddressNotSet.GetHashCode().ToString(); meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MerchantAddressNotSet); customRespmessage.Meta = meta; return customRespmessage; }
                ServiceOrder order = null;
                // Filtering by ServiceProviderId and provider type means an order that belongs to
                // another merchant is reported as CanNotGetOrder, the same as an order that does
                // not exist. The includes eager-load the related entities before the order is
                // handed to AcceptEx.
                order = await Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent).Include(o => o.Client).Include(o => o.Coupon).Include(o => o.Evaluation).Include(o => o.PaymentRecord).Include(o => o.Refunds).Include(o => o.Notes).Include(o => o.ServiceType).Include(o => o.Pictures).Include(o => o.OperatingRecords).Where(x => x.ServiceProviderId == merchant.UserId && x.ServiceProviderType == UserTypeEnum.Merchant).FirstOrDefaultAsync(x => x.Id == id);
                if (order == null) { meta.ErrorCode = ErrorCode.CanNotGetOrder.GetHashCode().ToString(); meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.CanNotGetOrder); customRespmessage.Meta = meta; return customRespmessage; }
                // AcceptEx returns an ActionResult whose ErrorCode and Message become the response
                // on failure.
                DomainModel.Common.ActionResult result = Ioc.Kernel.Get<ServiceOrderProcessor>().AcceptEx(order, merchant);
                if (result.IsSuccess)
                {
                    WebApiCommon.Jobs.AcceptOrderNotifyJobArgs paym = new WebApiCommon.Jobs.AcceptOrderNotifyJobArgs() { OrderId = order.Id };
                    // The notify job is enqueued before the Taolife and third-party steps, so it
                    // is already queued even if a later step returns an error.
                    BELVADEX.Caller.Framework.Jobs.HangfireBackgroundJobManager.Instance.Enqueue<WebApiCommon.Jobs.AcceptOrderNotifyJob, WebApiCommon.Jobs.AcceptOrderNotifyJobArgs>(paym);

                    // The Taolife row is found by comparing its taobao_order_id text with
                    // OrderCode. The sync runs only when such a row exists and the order's Source
                    // is TaoLife.
                    DomainModel.Aggregate.OrderAggregate.TaolifeOrder tll = Ioc.Kernel.Get<DomainModel.Repository.ITaolifeOrderRepository>().First(r => r.taobao_order_id.ToString() == order.OrderCode);
                    if (tll != null && order.Source == OrderFromEnum.TaoLife)
                    {
                        ProcessorTaolifeSync.ServerInfo serverInfo = new ProcessorTaolifeSync.ServerInfo()
                        {
                            serverName = merchant.Name,
                            serverPhone = merchant.PhoneNumber
                        };
                        if (tll.order_action_type < 3)
                        {
                            // The two status calls run in order, 3 and then 4 with the merchant's
                            // name and phone. The first one that reports an error stops the
                            // request with OtherError and a Taolife/system status mismatch
                            // message, although the order has already been accepted above.
                            if (timer.IsChangeTaolifeStatusError(3, Convert.ToInt64(order.OrderCode), null)) { meta.ErrorCode = ErrorCode.OtherError.GetHashCode().ToString(); meta.ErrorMsg = "淘生活订单与系统订单状态不一致"; customRespmessage.Meta = meta; return customRespmessage; }
                            if (timer.IsChangeTaolifeStatusError(4, Convert.ToInt64(order.OrderCode), serverInfo)) { meta.ErrorCode = ErrorCode.OtherError.GetHashCode().ToString(); meta.ErrorMsg = "淘生活订单与系统订单状态不一致"; customRespmessage.Meta = meta; return customRespmessage; }
                        }
                    }

                    if (order.Source == OrderFromEnum.JD || order.Source == OrderFromEnum.JD2 || order.Source == OrderFromEnum.JDHK || order.Source == OrderFromEnum.TSB)
                    {
                        // The order id is sent as upper-case GUID text, and the merchant's
                        // MobilePhone is passed here rather than the PhoneNumber used for Taolife.
                        BELVADEX.Caller.Framework.Jobs.HangfireBackgroundJobManager.Instance.Enqueue<WebApiCommon.Jobs.ThirdPaMerchantReceiptOrderJob, WebApiCommon.Jobs.ThirdPaMerchantReceiptOrderJob.ThirdPaMerchantReceiptOrderJobArgs>(new WebApiCommon.Jobs.ThirdPaMerchantReceiptOrderJob.ThirdPaMerchantReceiptOrderJobArgs
                        {
                            orderId = order.Id.ToString().ToUpper(),
                            merchantId = merchant.Id.ToString(),
                            merchantName = merchant.Name,
                            merchantPhone = merchant.MobilePhone,
                        });
                    }
                }
                else
                {
                    // A failed AcceptEx still returns normally, and the caller learns of the
                    // failure only from these Meta fields.
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its message, and the client receives only the
                // generic OtherError description.
                LoggerHelper.Error(ex.Message, ex);

                meta.ErrorCode = ErrorCode.OtherError.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.OtherError);
            }

            customRespmessage.Meta = meta;
            return customRespmessage;
        }
    }
}
