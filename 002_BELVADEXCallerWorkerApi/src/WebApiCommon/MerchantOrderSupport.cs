/*
 * Helpers for the merchant order API. TokenProvider.GetToken reads Token from the header or query
 * string, looks it up in the token repository, and returns a ProjectToken whose project id is
 * always 0. The loaders resolve repositories from the Ninject kernel and parse string ids. They
 * return completed Tasks holding null when the id is not numeric or the record is missing or
 * deleted. OrderManager.MCreateNewOrder uses ServicePropertyManager to check the service in the
 * order's first detail line before it adds the order in an already-accepted state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;

namespace WebApiCommon
{
    /// <summary>
    /// 派单接口的令牌：当前用户（及项目，不分项目时为 0）
    /// </summary>
    public static class TokenProvider
    {
        /// <summary>请求的有效令牌；没有时为 null</summary>
        public static ProjectToken GetToken
        {
            get
            {
                // The header wins over the query string. A header that is present but empty is not
                // replaced by the query value and ends as no token.
                string key = HttpContext.Current?.Request.Headers["Token"] ?? HttpContext.Current?.Request.QueryString["Token"];
                var token = string.IsNullOrEmpty(key) ? null : Ioc.Kernel.Get<BELVADEX.Caller.Framework.Token.ITokenRepository>().First(key);
                // A stored token with an empty Key counts as invalid.
                return string.IsNullOrEmpty(token?.Key) ? null : new ProjectToken { CurrentUser = new TokenOwner { Id = token.UserId }, CurrentProject = new TokenOwner() };
            }
        }
    }

    /// <summary>
    /// 令牌的用户与项目
    /// </summary>
    public class ProjectToken
    {
        public TokenOwner CurrentUser { get; set; }

        public TokenOwner CurrentProject { get; set; }
    }

    public class TokenOwner
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// 常用的返回状态
    /// </summary>
    public static class MetaProvider
    {
        public static Meta Ok(string message) => new Meta { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = message };

        public static Meta Other(string message) => new Meta { ErrorCode = ((int)ErrorCode.OtherError).ToString(), ErrorMsg = message };
    }

    /// <summary>
    /// 带客户端信息的日志
    /// </summary>
    public static class LogHelper
    {
        public static void Error(string client, string message, Exception ex) => LoggerHelper.Error(client + " " + message, ex);
    }

    /// <summary>
    /// 客户端信息
    /// </summary>
    public static class LogClientInfo
    {
        public static string DefaultClientMessage()
        {
            var request = HttpContext.Current?.Request;
            // Outside a request the text is empty. Otherwise it is the method, raw URL and client
            // address, separated by spaces.
            return request == null ? "" : $"{request.HttpMethod} {request.RawUrl} {request.UserHostAddress}";
        }
    }

    /// <summary>
    /// JSON 转对象
    /// </summary>
    public static class JsonNetSerializer
    {
        public static T Deserialize<T>(JObject obj) => obj.ToObject<T>();
    }

    /// <summary>
    /// 商户的账户
    /// </summary>
    public static class MerchantManager
    {
        /// <summary>商户及其账户；没有时为 null</summary>
        public static Task<MerchantAccount> GetById(string id)
        {
            // A non-numeric id gives null without querying the repository.
            var merchant = int.TryParse(id, out int merchantId) ? Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.Id == merchantId) : null;
            // Account is matched by the merchant's UserId, not its Id, and may be null even when
            // the merchant exists.
            return Task.FromResult(merchant == null ? null : new MerchantAccount { Merchant = merchant, Account = Ioc.Kernel.Get<IAccountRepository>().First(x => x.UserId == merchant.UserId) });
        }
    }

    public class MerchantAccount
    {
        public Merchant Merchant { get; set; }

        public Account Account { get; set; }
    }

    /// <summary>
    /// 商户服务项目的合同
    /// </summary>
    public static class ServicePropertyManager
    {
        /// <summary>商户服务（按城市）的合同预扣费（即保证金）；没有时为 null</summary>
        public static Task<ServiceContract> GetByMWSI(string merchantServiceId, string cityId)
        {
            var service = int.TryParse(merchantServiceId, out int id) ? Ioc.Kernel.Get<IMerchantServiceRepository>().First(x => !x.IsDelete && x.Id == id) : null;
            // DepositMoney takes the service's AssuranceAmount.
            return Task.FromResult(service == null ? null : new ServiceContract { ServiceTypeId = service.ServiceTypeId, DepositMoney = service.AssuranceAmount });
        }
    }

    public class ServiceContract
    {
        public int ServiceTypeId { get; set; }

        /// <summary>预支付金额</summary>
        public decimal DepositMoney { get; set; }
    }

    /// <summary>
    /// 商家下单
    /// </summary>
    public static class OrderManager
    {
        /// <summary>
        /// 令牌的商户给自己下单（订单即为商户已接单）；商户不符或服务不存在时为 null
        /// </summary>
        public static async Task<CreatedOrder> MCreateNewOrder(ServiceOrder order, TokenPrincipal token)
        {
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.UserId == token.UserId);
            // The contract comes from the first detail's MerchantWorkerServiceItemId. An order
            // with no details passes a null id, so it finds no contract.
            var contract = await ServicePropertyManager.GetByMWSI(order.ServiceOrderDetails.FirstOrDefault()?.MerchantWorkerServiceItemId, order.CityId);
            // The order's MerchantId text must equal the token merchant's Id, e.g. merchant 12
            // needs "12". A mismatch, an unknown merchant or a missing service returns null, and
            // nothing is stored.
            if (merchant == null || order.MerchantId != merchant.Id.ToString() || contract == null)
            {
                return null;
            }
            order.Id = Guid.NewGuid();
            // The code is MO followed by the local time as yyyyMMddHHmmssfff, 19 characters in
            // all.
            order.OrderCode = "MO" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            order.CreateTime = DateTime.Now;
            order.AcceptTime = DateTime.Now;
            order.ServiceTypeId = contract.ServiceTypeId;
            order.ServiceProviderType = UserTypeEnum.Merchant;
            order.ServiceProviderId = merchant.UserId;
            // The merchant is set as provider, and the order starts in
            // ServicePersonnelHaveVisitedTheDoor with an Accept record naming the merchant.
            order.Status = OrderStatusEnum.ServicePersonnelHaveVisitedTheDoor;
            order.AddOperatingRecord(null, merchant.Name, "商家下单", OrderOperatingEnum.Accept);
            Ioc.Kernel.Get<IServiceOrderRepository>().Add(order);
            // Id is the new Guid as text, and No is the order code.
            return new CreatedOrder { Id = order.Id.ToString(), No = order.OrderCode };
        }
    }

    public class CreatedOrder
    {
        public string Id { get; set; }

        public string No { get; set; }
    }
}
