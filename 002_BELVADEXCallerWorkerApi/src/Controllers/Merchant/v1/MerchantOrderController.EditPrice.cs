/*
 * Lets a merchant change an order's total price. It validates the token and parameters read from a
 * dynamic request body, loads the merchant for the token's user, and loads the requested order
 * only if that merchant is its provider. It then checks the new price against the deposit and the
 * order's price type, and applies the change through ServiceOrderProcessor. On success it
 * recalculates activity offers and texts the customer. Every outcome is reported through the
 * response Meta, and exceptions are logged and reported as OtherProblem.
 */
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using WebApiCommon.MethodExtension;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// 调整价格
        /// </summary>
        /// <returns></returns>
        [Route("order/edit/price")]
        [HttpPost]
        public async Task<BaseResponse<object>> EditPrice(dynamic obj)
        {
            BaseResponse<object> response = new BaseResponse<object>();
            // A null body is rejected with InvalidParams before any Meta is built or the token is
            // read.
            if (obj == null)
            {
                response.Meta = new Meta()
                {
                    ErrorCode = ((int)ErrorCode.InvalidParams).ToString(),
                    ErrorMsg = ErrorCode.InvalidParams.GetDescriptionFromEnumValue()
                };
                return response;
            }
            // Meta starts as SUCCESS. Each failed check overwrites it and returns early, so
            // reaching the end untouched means success.
            Meta meta = new Meta()
            {
                ErrorCode = ((int)ErrorCode.SUCCESS).ToString(),
                ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue()
            };
            try
            {
                // The null-conditional ToString turns a null field value into a null string, which
                // the checks below treat as empty.
                string tokenString = obj.Token?.ToString();
                string orderId = obj.OrderId?.ToString();
                string newPrice = obj.NewPrice?.ToString();
                //验证Token
                if (string.IsNullOrWhiteSpace(tokenString))
                {
                    // For an enum, GetHashCode yields its underlying integer value, matching the
                    // (int) cast used elsewhere in this method.
                    meta.ErrorCode = ErrorCode.AccessTokenInvalid.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.AccessTokenInvalid.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // VerifyToken writes its own error into meta by ref when it fails, so a null token
                // is answered with whatever meta now holds.
                var token = new Helper().VerifyToken(tokenString, ref meta);
                if (token == null)
                {
                    response.Meta = meta;
                    return response;
                }
                if (string.IsNullOrWhiteSpace(orderId))
                {
                    meta.ErrorCode = ErrorCode.InvalidParams.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "OrderId");
                    response.Meta = meta;
                    return response;
                }
                // Only null or empty is caught here. A whitespace-only NewPrice passes this check
                // and is then rejected by TryParse as not a number.
                if (string.IsNullOrEmpty(newPrice))
                {
                    meta.ErrorCode = ErrorCode.InvalidParams.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "NewPrice");
                    response.Meta = meta;
                    return response;
                }
                decimal decimalNewPrice;
                if (!decimal.TryParse(newPrice, out decimalNewPrice))
                {
                    meta.ErrorCode = ErrorCode.InvalidParams.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}必须为数字", "NewPrice");
                    response.Meta = meta;
                    return response;
                }
                // A malformed OrderId makes the Guid constructor throw, which lands in the catch
                // block and is reported as OtherProblem rather than InvalidParams.
                Guid id = new Guid(orderId);
                //获取商户
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.User).Where(x => !x.IsDelete && x.UserId == token.UserId).FirstOrDefaultAsync();
                // No non-deleted merchant is linked to the token's user, so the caller cannot act
                // as a merchant.
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.MerchantNotExist.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.MerchantNotExist.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // The provider filter and the id filter together mean an order owned by another
                // provider is reported as not found. The included Client and ServiceType are read
                // later by the activity and SMS steps.
                var order = await Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(o => o.Agent)
                     .Include(o => o.Client)
                     .Include(o => o.Coupon)
                     .Include(o => o.Evaluation)
                     .Include(o => o.PaymentRecord)
                     .Include(o => o.Refunds)
                     .Include(o => o.Notes)
                   .Include(o => o.ServiceType)
                  .Include(o => o.Pictures).Include(o => o.OperatingRecords)
                    .Where(x => x.ServiceProviderId == merchant.UserId && x.ServiceProviderType == UserTypeEnum.Merchant).Where(x => x.Id == id).FirstOrDefaultAsync();
                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.OrderNotFound.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.OrderNotFound.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // For example, with a deposit of 50 a new price of 40 is rejected while 50 passes.
                // Orders without a deposit skip this check.
                if (order.DepositAmount.HasValue && decimalNewPrice < order.DepositAmount.Value)
                {
                    meta.ErrorCode = ErrorCode.InvalidParams.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("新价格不能少于订金金额{0}元", order.DepositAmount.Value.ToAppDisplay());
                    response.Meta = meta;
                    return response;
                }
                // Failure here is signalled only through meta by ref, so the code compares meta's
                // code with the success code string.
                var servicePriceMos = OrderHelper.GetOrderServicePropertyPrice(order, ref meta);
                if (meta.ErrorCode != ErrorCode.SUCCESS.GetHashCode().ToString())
                {
                    response.Meta = meta;
                    return response;
                }
                // servicePriceMos may be null, in which case a null PriceType is passed to the
                // rule check.
                var result = order.CanMerchantChangePrice(servicePriceMos?.PriceType);
                if (!result.IsSuccess)
                {
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                    response.Meta = meta;
                    return response;
                }
                // merchant.User was loaded by the Include on the merchant query and is passed as
                // the acting user.
                var resultMessage = Ioc.Kernel.Get<ServiceOrderProcessor>().EditTotalPrice(order, decimalNewPrice, merchant.User);
                if (resultMessage.IsSuccess)
                {
                    // Once the price has changed, the activities available to this client and
                    // service type are computed again and reset on the order.
                    var servicePropertyMos = Ioc.Kernel.Get<IActivityNgProcessor>().GetAvailableActivityNgForClients(order.Client, order.ServiceType.Id, order);
                    Ioc.Kernel.Get<IActivityNgProcessor>().ResetActivityNg(order, servicePropertyMos);
                    if (order.Source == OrderFromEnum.OutSideEbuy || order.Source == OrderFromEnum.OutSideMeiTuan)
                    {
                        // The remaining amount subtracts the deposit only when it is paid off. For
                        // example, a total of 300 with a paid deposit of 100 gives 200, and an
                        // unpaid deposit gives 300.
                        var remmidAmount = order.TotalPrice.Value - (order.DepositIsPayOff.HasValue && order.DepositIsPayOff.Value ? order.DepositAmount.Value : 0);
                        var paymentmos = OrderHelper.CreateShortUrlObj(order, LinkTypeEnum.Hbb_Settle, ref meta);
                        // The SMS is sent only if creating the short link left meta at success.
                        // Otherwise the link error is returned even though the price has already
                        // changed.
                        if (meta.ErrorCode == ErrorCode.SUCCESS.GetHashCode().ToString())
                            BELVADEX.Caller.Framework.Utils.SMS.Instance.SendSMS(order.PhoneNumber, string.Format("您预约{0}的{1}服务费用为{2}元，待支付{3}元，安全支付链接：{4}，请及时支付剩余费用", string.Format("{0:MM月dd日HH:mm}", order.ServiceStartAt), order.ServiceType.Name, order.TotalPrice, remmidAmount, paymentmos.Url), false);
                    }
                    else
                    {
                        // An order that already has a FinalPrice gets the confirm-price template,
                        // and any other order gets the set-price template.
                        string templateKey = order.FinalPrice.HasValue ? "confirmorderprice" : "setorderprice";
                        BELVADEX.Caller.Framework.Utils.SMS.Instance.SendSMS(order.PhoneNumber, string.Format(BELVADEX.Caller.Framework.Utils.MessageHelper.GetMessageContent(templateKey, "content"), string.Format("{0:MM月dd日HH:mm}", order.ServiceStartAt), order.ServiceType.Name, order.TotalPrice), false);
                    }
                }
                else
                {
                    // The processor's own error code and message are passed back unchanged.
                    meta.ErrorCode = resultMessage.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = resultMessage.Message;
                    response.Meta = meta;
                    return response;
                }
            }
            catch (Exception ex)
            {
                // An exception after EditTotalPrice still reports OtherProblem, even though the
                // price change may already have been applied.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ((int)ErrorCode.OtherProblem).ToString();
                meta.ErrorMsg = ErrorCode.OtherProblem.GetDescriptionFromEnumValue();
            }
            // Reached on full success or after an exception, and returns whichever meta is
            // current.
            response.Meta = meta;
            return response;
        }
    }
}
