/*
 * Builds the view of an order that a worker may grab. The address is masked, the price is shown
 * per unit, and the distance is shown as text. A fixed-price order gets a per-unit price and the
 * grab reward matched on its total price. Any other order is shown as negotiable with a starting
 * price. The worker's income comes from ServiceOrderProcessor. ScrambleOrderListResponse wraps a
 * count and a list of these items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Order;
using DomainModel.Aggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Service;
using Ninject;
using WebApiCommon.MethodExtension;
using WebApiCommon.ResponseBody.Order;

namespace WebApiCommon.ResponseBody.Scramble
{
    /// <summary>
    /// 抢单-师傅可抢的订单
    /// </summary>
    public class PendingOrder
    {
        /// <summary>
        /// Matches each run of one or more digits.
        /// </summary>
        private static readonly Regex Digits = new Regex(@"\d+");

        public PendingOrder()
        {
        }

        /// <summary>
        /// 师傅可抢的订单：门牌号打码，固定价格按师傅单价并给出抢单奖励，面议给出起步价
        /// </summary>
        public PendingOrder(ServiceOrder order, Worker worker, ServiceProperty property, double distance)
        {
            OrderId = order.Id.ToString();
            // The product name is added in front only when there is a product and its name differs
            // from the property name.
            ServiceTypeName = property.ServiceProduct == null || property.ServiceProduct.Name == property.Name
                ? property.Name
                : property.ServiceProduct.Name + "：" + property.Name;
            // An order without a start time shows the current time.
            ServiceTime = Utility.ConvertDateTime(order.ServiceStartAt ?? DateTime.Now);
            string address2 = order.ServiceAddress2_OneTime;
            // Each run of digits in the second address line becomes a single asterisk, so "3幢201室"
            // becomes "*幢*室". A blank second line is appended unchanged.
            ServiceAddress1 = order.ServiceAddress1_OneTime + (string.IsNullOrWhiteSpace(address2) ? address2 : Digits.Replace(address2, "*"));
            Memo = order.ServiceContent;
            // Pictures with no name are dropped, and backslashes become URL slashes. When the
            // order has no picture collection, Pictures stays null.
            Pictures = order.Pictures?.Where(x => x.Name != null).Select(x => PicturePath.ServicePicturePath + x.Name.Replace('\\', '/')).ToList();

            Meta meta = null;
            // The failure reason is ignored. A null price record sends the order to the negotiable
            // branch, because the PriceType test below is then false.
            var propertyPrice = OrderHelper.GetOrderServicePropertyPrice(order, ref meta);
            // The worker's own service entry for this type. When there is none, ServicePrice stays
            // null.
            var service = worker.Services.FirstOrDefault(x => x.ServiceTypeId == order.ServiceType.Id);
            // A missing quantity counts as 1, here and in the division below.
            Total = (order.Total ?? 1).ToString();
            UnitName = propertyPrice?.UOM?.UnitName;
            OrderTime = Utility.ConvertDateTime(order.CreateTime);
            ServicePrice = service?.Price.ToString("#0.00");
            if (propertyPrice?.PriceType == ServicePriceTypeEnum.固定价格)
            {
                IsNegotiable = "0";
                // The unit price is the total price divided by the quantity: 150 for 3 units shows
                // "50.00". Without a total price, Price stays null.
                Price = order.TotalPrice.HasValue ? (order.TotalPrice.Value / (order.Total ?? 1)).ToAppDisplay() : null;
                // The reward is matched against the whole order total, not the unit price. A
                // missing total is matched as 0.
                RewardInfo = OrderHelper.GetRewardInfo(property.RewardConfigurations, RewardTriggerEnum.抢单, UserTypeEnum.Worker, order.TotalPrice ?? 0);
            }
            else
            {
                IsNegotiable = "1";
                // The starting price is never below 1: a missing default, 0 or 0.5 shows "1.00",
                // and 30 shows "30.00".
                StartingPrice = Math.Max(propertyPrice?.DefaultPrice ?? 0, 1).ToAppDisplay();
            }

            double metre = distance * 1000;
            // Distance comes in kilometres. Below 100 m it shows "100米". Below 1 km, 0.5 is added
            // before rounding, so 456.2 m shows "457米". From 1 km up it has one decimal, so 2.36
            // shows "2.4公里".
            Distance = metre < 100 ? "100米" : metre < 1000 ? Math.Round(metre + 0.5) + "米" : distance.ToString("0.0") + "公里";

            // The processor is resolved without the request's unit of work. A null income leaves
            // the field null.
            OrderProviderIncome = Ioc.Kernel.Get<ServiceOrderProcessor>().ServiceProviderIncome(order, worker)?.ToAppDisplay();
            // Notes are listed newest first.
            Notes = order.Notes.OrderByDescending(x => x.CreateTime).Select(x => x.Content).ToList();
            // Deposit info is given only when both the amount and the paid flag are set.
            if (order.DepositAmount != null && order.DepositIsPayOff != null)
            {
                DepositInfo = new DepositInfo
                {
                    DepositAmount = order.DepositAmount.Value.ToAppDisplay(),
                    DepositIsPayOff = order.DepositIsPayOff.Value ? "1" : "0"
                };
            }
        }

        /// <summary>订单编号</summary>
        public string OrderId { get; set; }

        /// <summary>服务类型名称</summary>
        public string ServiceTypeName { get; set; }

        /// <summary>服务时间</summary>
        public string ServiceTime { get; set; }

        /// <summary>服务地址（门牌号打码）</summary>
        public string ServiceAddress1 { get; set; }

        /// <summary>问题描述</summary>
        public string Memo { get; set; }

        public List<string> Pictures { get; set; }

        /// <summary>是否面议：1 面议，0 固定价格</summary>
        public string IsNegotiable { get; set; }

        public string Price { get; set; }

        /// <summary>面议起步价</summary>
        public string StartingPrice { get; set; }

        public string UnitName { get; set; }

        public string Total { get; set; }

        /// <summary>下单时间</summary>
        public string OrderTime { get; set; }

        /// <summary>师傅的服务单价</summary>
        public string ServicePrice { get; set; }

        public string Distance { get; set; }

        /// <summary>师傅收入</summary>
        public string OrderProviderIncome { get; set; }

        /// <summary>抢单奖励</summary>
        public RewardInfo RewardInfo { get; set; }

        public List<string> Notes { get; set; }

        /// <summary>订金信息</summary>
        public DepositInfo DepositInfo { get; set; }
    }

    /// <summary>
    /// 抢单列表
    /// </summary>
    public class ScrambleOrderListResponse
    {
        /// <summary>
        /// The count is sent as text, separately from the list.
        /// </summary>
        public string OrderCount { get; set; }

        /// <summary>
        /// Starts as an empty list, so a response with no orders has an empty list rather than
        /// null.
        /// </summary>
        public List<PendingOrder> Orders { get; set; } = new List<PendingOrder>();
    }
}
