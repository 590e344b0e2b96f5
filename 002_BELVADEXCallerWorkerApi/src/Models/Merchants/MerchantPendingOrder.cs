/*
 * Turns a ServiceOrder into the card a merchant sees when grabbing orders. The four-argument
 * constructor masks the second address line and builds picture paths. It derives a per-unit price
 * and quantity, then picks a reward rule for fixed-price orders or a starting price for negotiable
 * ones. It also formats the distance, works out the merchant's income through a
 * ServiceOrderProcessor resolved from Ioc.Kernel, and copies notes and deposit data. The internal
 * fields _orderTime, _distance and _price keep raw values next to the formatted strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainModel.Aggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Service;
using Ninject;
using WebApiCommon;
using WebApiCommon.MethodExtension;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 抢单-待处理订单
    /// </summary>
    public class MerchantPendingOrder
    {
        /// <summary>
        /// 定金信息
        /// </summary>
        public BELVADEX.Caller.WorkerApi.Models.Order.DepositInfo DepositInfo { get; set; }
        /// <summary>
        /// 订单收入
        /// </summary>
        public string OrderProviderIncome { get; set; }
        /// <summary>
        /// Set only for fixed-price orders that have a matching reward configuration; otherwise it
        /// stays null.
        /// </summary>
        public WebApiCommon.ResponseBody.Order.RewardInfo RewardInfo { get; set; }
        /// <summary>
        /// 抢单价
        /// </summary>
        public string StartingPrice { get; set; }
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// 服务类型名称
        /// </summary>
        public string ServiceTypeName { get; set; }
        /// <summary>
        /// 服务时间
        /// </summary>
        public string ServiceTime { get; set; }
        /// <summary>
        /// 服务地址，目前只显示道路信息
        /// </summary>
        public string ServiceAddress1 { get; set; }
        /// <summary>
        /// 描述问题
        /// </summary>
        public string Memo { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public List<string> Pictures { get; set; }
        /// <summary>
        /// 是否面议:1面议 0固定价格
        /// </summary>
        public string IsNegotiable { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// 等级单位名称
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// Quantity as text; it is "1" when order.Total is null.
        /// </summary>
        public string Total { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public string OrderTime { get; set; }
        /// <summary>
        /// 商户服务单价
        /// </summary>
        public string ServicePrice { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        public string Distance { get; set; }
        /// <summary>
        /// The raw order creation time, kept next to the formatted OrderTime.
        /// </summary>
        internal DateTime _orderTime;
        /// <summary>
        /// 备注，兼容app需要用数组
        /// </summary>
        public List<string> Notes { get; set; }
        /// <summary>
        /// Matches each run of digits; used below to hide numbers in the second address line.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"\d+");
        /// <summary>
        /// Distance in kilometres, as the distance formatting below treats it.
        /// </summary>
        internal double _distance = 0.000;
        /// <summary>
        /// For fixed-price orders this is unit price times quantity; for negotiable orders it is
        /// the order TotalPrice, or 0 when that is missing.
        /// </summary>
        internal decimal _price = 0;

        /// <summary>
        /// Leaves every property at its default; only the four-argument constructor fills the card.
        /// </summary>
        public MerchantPendingOrder()
        {

        }

        /// <summary>
        /// 商户订单处理
        /// </summary>
        public MerchantPendingOrder(ServiceOrder order, Merchant merchant, ServiceProperty newService, double d) : this()
        {
            this._distance = d;
            OrderId = order.Id.ToString();
            // The product name and service name are joined with a full-width colon when they
            // differ, e.g. product "Cleaning" and service "Deep" give "Cleaning：Deep". When they
            // are equal, or there is no product, the result is just the service name.
            ServiceTypeName = newService.ServiceProduct == null
                ? newService.Name
                : (newService.ServiceProduct.Name == newService.Name
                    ? newService.Name
                    : newService.ServiceProduct.Name + "：" + newService.Name);

            // An order with no start time shows the current time.
            ServiceTime = Utility.ConvertDateTime(order.ServiceStartAt ?? System.DateTime.Now);
            var tmp = order.ServiceAddress2_OneTime;
            if (!string.IsNullOrWhiteSpace(tmp))
            {
                if (reg.IsMatch(tmp))
                {
                    // Each digit run becomes a single "*", e.g. "Block 3 Room 402" becomes "Block
                    // * Room *".
                    tmp = reg.Replace(tmp, "*");
                }
                else if (tmp.Length >= 5)
                {
                    // With no digits and at least five characters, the last five characters are
                    // taken and every occurrence of that substring is replaced with "*". So
                    // "ABCDEABCDE" becomes "**". Shorter strings without digits are unchanged.
                    tmp = tmp.Replace(tmp.Substring(tmp.Length - 5), "*");
                }
            }

            ServiceAddress1 = order.ServiceAddress1_OneTime + tmp;
            Memo = order.ServiceContent;
            // Null when the order has no picture collection. Otherwise, pictures with null names
            // are skipped and backslashes become forward slashes before the service picture path
            // is prefixed.
            Pictures = order.Pictures?.Where(x => x.Name != null)
                .Select(r =>
                    $"{PicturePath.ServicePicturePath + r.Name.Replace('\\', '/')}").ToList();

            //商户服务单价
            Meta meta = null;
            ServicePropertyPrice propertyPrice = OrderHelper.GetOrderServicePropertyPrice(order, ref meta);
            Total = (order.Total ?? 1).ToString();
            // Price is per unit, e.g. TotalPrice 300 with Total 3 gives 100. With no Total, the
            // whole TotalPrice is treated as one unit.
            Price = order.TotalPrice.HasValue
                ? (order.TotalPrice.Value / (decimal) (order.Total ?? 1)).ToAppDisplay()
                : null;
            if (propertyPrice?.PriceType == ServicePriceTypeEnum.固定价格)
            {
                // _price is rebuilt from the display strings, so it carries display rounding. A
                // null Price converts to 0.
                _price = (Convert.ToDecimal(Price) * Convert.ToDecimal(Total));
                IsNegotiable = "0";
                // Candidate rewards are not deleted, are online, use trigger 抢单 and list the
                // merchant user type's integer code in the comma-separated Receiver. They are
                // ordered newest first.
                var orderByDescending = newService.RewardConfigurations.Where(x =>
                        !x.IsDelete && x.RewardTrigger == RewardTriggerEnum.抢单 &&
                        x.Receiver.Split(',').Contains(((BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.商户)
                            .GetHashCode()).ToString()) &&
                        x.Status == OnOffLineEnum.Online)
                    .OrderByDescending(x => x.CreateDateTime);
                // A rule with no threshold wins first. After that, threshold rules are tried in a
                // fixed order: 大于, 大于等于, 等于, 小于等于, 小于, and the newest match is taken at each step.
                // For example, with _price 150, a 大于 rule with OrderPrice 200 matches because 150
                // < 200.
                var first = orderByDescending.FirstOrDefault(x => !x.OrderPrice.HasValue || !x.GLE.HasValue);
                if (first == null)
                {
                    first = orderByDescending.FirstOrDefault(x => x.OrderPrice.HasValue && x.GLE.HasValue &&
                                                                  x.GLE.Value == GreaterLessEqualEnum.大于 &&
                                                                  this._price < x.OrderPrice.Value);
                }

                if (first == null)
                {
                    first = orderByDescending.FirstOrDefault(x => x.OrderPrice.HasValue && x.GLE.HasValue &&
                                                                  x.GLE.Value == GreaterLessEqualEnum.大于等于 &&
                                                                  this._price <= x.OrderPrice.Value);
                }

                if (first == null)
                {
                    first = orderByDescending.FirstOrDefault(x => x.OrderPrice.HasValue && x.GLE.HasValue &&
                                                                  x.GLE.Value == GreaterLessEqualEnum.等于 &&
                                                                  this._price == x.OrderPrice.Value);
                }

                if (first == null)
                {
                    first = orderByDescending.FirstOrDefault(x => x.OrderPrice.HasValue && x.GLE.HasValue &&
                                                                  x.GLE.Value == GreaterLessEqualEnum.小于等于 &&
                                                                  this._price > x.OrderPrice.Value);
                }

                if (first == null)
                {
                    first = orderByDescending.FirstOrDefault(x => x.OrderPrice.HasValue && x.GLE.HasValue &&
                                                                  x.GLE.Value == GreaterLessEqualEnum.小于 &&
                                                                  this._price >= x.OrderPrice.Value);
                }

                if (first != null)
                    RewardInfo = new WebApiCommon.ResponseBody.Order.RewardInfo()
                    {
                        Id = first.ID.ToString(),
                        Amount = first.Amount.ToString()
                    };
            }
            else
            {
                // Negotiable order: the starting price is DefaultPrice with a floor of 1, so a
                // missing or zero default shows as 1.
                IsNegotiable = "1";
                StartingPrice = Math.Max(propertyPrice?.DefaultPrice ?? decimal.Zero, decimal.One).ToAppDisplay();
                _price = order.TotalPrice ?? decimal.Zero;
            }

            UnitName = propertyPrice?.UOM?.UnitName;
            OrderTime = Utility.ConvertDateTime(order.CreateTime);

            // The merchant's own price for this service type, with two decimals. It is null when
            // the merchant has no matching service.
            ServicePrice = merchant.Services?.FirstOrDefault(r => r.ServiceTypeId == order.ServiceType.Id)
                ?.Price.ToString("#0.00");
            this._orderTime = order.CreateTime;

            #region 距离

            // Examples: 0.05 km is 50 m and shows "100米". 0.4567 km is 456.7 m; adding 0.5 gives
            // 457.2, which rounds to "457米". 2.36 km shows "2.4公里".
            var dd = _distance * 1000.00;
            if (dd < 100.00)
                Distance = "100米";
            else if (dd < 1000.00)
                Distance = Math.Round(dd + 0.5) + "米";
            else
                Distance = _distance.ToString("0.0") + "公里";

            #endregion

            // Without an order TotalPrice, no income is computed and OrderProviderIncome stays
            // null.
            if(order.TotalPrice != null                                             /*上门服务费*/
               )
            {
                // If the merchant has no service of this type, the price falls back to 0 and
                // priceType is null.
                var settle = merchant?.Services?.FirstOrDefault(s => s.ServiceTypeId == order.ServiceType.Id);
                var serviceTypeSettleRatio = settle?.Price ?? decimal.Zero;//商户服务价格
                var priceType = settle?.PriceType;//R_商户服务价格计算方式
                var incomeResult = Ioc.Kernel.Get<ServiceOrderProcessor>().ReCalculateServiceProviderIncome(order,
                    serviceTypeSettleRatio, priceType);//计算订单收入余额
                if (incomeResult != null)
                {
                    // For orders with WxOrderMerchantId 0 that are not fixed-price (a null
                    // priceType counts) or that use 统一比例, the income is scaled by a ratio. The
                    // ratio is the service's ServiceTypeSettleRatio, or merchant.Rake if that is
                    // absent, rounded to two places. Example: ratio 0.8 and income 250 give
                    // 200.00.
                    if (order.WxOrderMerchantId == 0 && (
                        priceType != ServicePriceTypeEnum.固定价格 ||                                               /*固定价格*/
                        settle?.PriceCalcuType == PriceCalcuTypeEnum.统一比例))                                                  /*统一比例*/
                    {
                        var maxServiceTypeSettleRatio = decimal.Zero;
                        if(settle?.ServiceTypeSettleRatio != null)
                        {
                            var zvalue = (decimal)settle?.ServiceTypeSettleRatio;
                            maxServiceTypeSettleRatio = decimal.Round(zvalue, 2);
                        }
                        else
                        {
                            maxServiceTypeSettleRatio = decimal.Round(Convert.ToDecimal(merchant.Rake), 2);
                        }

                        OrderProviderIncome = decimal.Round((maxServiceTypeSettleRatio * incomeResult.ServiceProviderIncome), 2).ToAppDisplay();
                        
                    }
                    else
                    {
                        // In every other case, the processor's income is shown without scaling.
                        OrderProviderIncome = incomeResult.ServiceProviderIncome.ToAppDisplay();
                    }
                }
            }
            // Notes is always a list, newest first, and empty when the order has none.
            Notes = new List<string>();
            if (order.Notes != null && order.Notes.Count > 0)
            {
                order.Notes.OrderByDescending(x => x.CreateTime).ToList().ForEach(x =>
                {
                    Notes.Add(x.Content);
                });
            }

            // Deposit details are sent only when both the amount and the paid flag are set. The
            // paid flag is "1" when paid and "0" otherwise.
            if (order.DepositAmount != null && order.DepositIsPayOff != null)
            {
                DepositInfo = new Order.DepositInfo();
                DepositInfo.DepositAmount = order.DepositAmount.Value.ToAppDisplay();
                DepositInfo.DepositIsPayOff = order.DepositIsPayOff.Value ? "1" : "0";
            }
            
        }
        

    }
}
