/*
 * Supplies order-related values for responses. It finds the price record for an order's service
 * type, picks the reward rule that applies to an order price, and builds the pay link URL.
 * Failures are reported through a Meta passed by ref. One price overload replaces that Meta, while
 * the link builder writes into the caller's Meta, which must not be null.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository.NewService;
using Ninject;
using WebApiCommon.ResponseBody.Order;

namespace WebApiCommon
{
    /// <summary>
    /// 订单的价格、奖励与支付链接
    /// </summary>
    public static class OrderHelper
    {
        /// <summary>
        /// 订单服务类型的价格（服务属性的第一个价格）；没有时 meta 记下原因并返回 null
        /// </summary>
        public static ServicePropertyPrice GetOrderServicePropertyPrice(ServiceOrder order, ref Meta meta)
        {
            // The price list is loaded eagerly with the property, and the first undeleted property
            // of the order's service type is used.
            var property = Ioc.Kernel.Get<IServicePropertyRepository>().All.Include(x => x.ServicePropertyPrices)
                .FirstOrDefault(x => !x.IsDelete && x.ServiceTypeId == order.ServiceType.Id);
            // The first price in the collection is taken. A missing property or an empty price
            // list both give null.
            var price = property?.ServicePropertyPrices.FirstOrDefault();
            if (price == null)
            {
                // The ref argument is replaced with a new Meta only on failure. On success the
                // caller's Meta is left as it was.
                meta = new Meta { ErrorCode = ((int)ErrorCode.OrderServiceProIsNull).ToString(), ErrorMsg = ErrorCode.OrderServiceProIsNull.GetDescriptionFromEnumValue() };
            }
            return price;
        }

        /// <summary>
        /// 订单服务类型的价格，并给出订单的服务地址
        /// </summary>
        public static ServicePropertyPrice GetOrderServicePropertyPrice(ServiceOrder order, out CustomOrderAddress orderAddress)
        {
            // The two address parts are joined with no separator between them.
            orderAddress = new CustomOrderAddress
            {
                Address = order.ServiceAddress1_OneTime + order.ServiceAddress2_OneTime,
                Lat = order.ServiceAddressLat_OneTime,
                Lng = order.ServiceAddressLng_OneTime
            };
            // The failure reason is thrown away here. Callers of this overload see only a null
            // price.
            Meta meta = null;
            return GetOrderServicePropertyPrice(order, ref meta);
        }

        /// <summary>
        /// 可领的奖励：上线、未删除、触发点相符、领奖人含该用户类型的配置，最新的先看；
        /// 没有价格门槛的优先，其次按 大于、大于等于、等于、小于等于、小于 的顺序匹配订单价格
        /// </summary>
        public static RewardInfo GetRewardInfo(ICollection<RewardConfiguration> rewards, RewardTriggerEnum trigger, UserTypeEnum receiver, decimal price)
        {
            // A null collection counts as empty. Receiver is a comma-separated list of user-type
            // integers matched as whole tokens: "1,3" matches type 3, but "13" does not.
            // Candidates are ordered newest first.
            var candidates = (rewards ?? new List<RewardConfiguration>())
                .Where(x => !x.IsDelete && x.RewardTrigger == trigger && x.Status == OnOffLineEnum.Online
                    && (x.Receiver ?? "").Split(',').Contains(((int)receiver).ToString()))
                .OrderByDescending(x => x.CreateDateTime).ToList();
            // A rule missing either OrderPrice or GLE has no threshold and beats every price rule.
            var first = candidates.FirstOrDefault(x => !x.OrderPrice.HasValue || !x.GLE.HasValue);
            // The operators are tried in a fixed order, and the first hit is kept. For price 100,
            // an older rule "大于 50" wins over a newer rule "小于 200", because 大于 is tried first.
            foreach (var gle in new[] { GreaterLessEqualEnum.大于, GreaterLessEqualEnum.大于等于, GreaterLessEqualEnum.等于, GreaterLessEqualEnum.小于等于, GreaterLessEqualEnum.小于 })
            {
                first = first ?? candidates.FirstOrDefault(x => x.OrderPrice.HasValue && x.GLE == gle && Matches(gle, price, x.OrderPrice.Value));
            }
            // Returns null when no rule matches.
            return first == null ? null : new RewardInfo { Id = first.ID.ToString(), Amount = first.Amount.ToString() };
        }

        private static bool Matches(GreaterLessEqualEnum gle, decimal price, decimal threshold)
        {
            switch (gle)
            {
                case GreaterLessEqualEnum.大于: return price > threshold;
                case GreaterLessEqualEnum.大于等于: return price >= threshold;
                case GreaterLessEqualEnum.等于: return price == threshold;
                case GreaterLessEqualEnum.小于等于: return price <= threshold;
                // 小于 and any other GLE value fall through to the strict less-than test.
                default: return price < threshold;
            }
        }

        /// <summary>
        /// 订单的支付链接（设置 PayLinkUrl 加上订单号）
        /// </summary>
        public static ShortUrl CreateShortUrlObj(ServiceOrder order, LinkTypeEnum linkType, ref Meta meta)
        {
            // The base address is read from the PayLinkUrl app setting on each call. A missing or
            // empty setting gives DATA_ERROR and a null result.
            string host = ConfigurationManager.AppSettings["PayLinkUrl"];
            if (string.IsNullOrEmpty(host))
            {
                meta.ErrorCode = ((int)ErrorCode.DATA_ERROR).ToString();
                meta.ErrorMsg = "没有配置支付链接地址";
                return null;
            }
            meta.ErrorCode = ((int)ErrorCode.Success).ToString();
            meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            // The URL is the host, then ?type= with the integer value of the link type, then
            // &orderId= with order.Id in the N format.
            return new ShortUrl { Url = $"{host}?type={(int)linkType}&orderId={order.Id:N}" };
        }
    }

    /// <summary>
    /// 订单的服务地址
    /// </summary>
    public class CustomOrderAddress
    {
        public string Address { get; set; }

        public string Lat { get; set; }

        public string Lng { get; set; }
    }

    /// <summary>
    /// 短链接
    /// </summary>
    public class ShortUrl
    {
        public string Url { get; set; }
    }
}
