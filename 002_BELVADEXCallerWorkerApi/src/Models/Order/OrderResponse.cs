/*
 * Builds the worker-side view of a service order: the constructor reads a ServiceOrder and fetches
 * related records through the Ioc kernel (the service property, the worker, a complaint, a
 * settlement), then fills mostly string-typed properties for the response. Pricing takes one of
 * two paths: the worker's fixed unit price for the service type, or the order's own total price.
 * That choice also drives reward info, refund and income. The version argument is used only to map
 * order status, and a non-null merchantId skips the refund and income calculation. A null order, a
 * null service type or no matching service property makes the constructor return early with every
 * property left at its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebApiCommon;
using WebApiCommon.ResponseBody;
using WebApiCommon.MethodExtension;
using System.IO;
using DomainModel.Repository;
using DomainModel.Aggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using Ninject;
using DomainModel.Service;
using DomainModel.Repository.NewService;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.DI;
using System.Data.Entity;
using WebApiCommon.ResponseBody.Order;

namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    /// <summary>
    /// Response model whose state is set entirely by the constructor; the public setters and the
    /// protected _price are written nowhere else in this class.
    /// </summary>
    public class OrderResponse
    {
        public WorkerOrderBtnInfo OrderBtnInfo { get; set; }
        /// <summary>
        /// Steps run in a fixed order: basic fields first, then pricing, which sets Price before
        /// Service copies it, then complaint, refund and income, and finally notes and buttons.
        /// </summary>
        public OrderResponse(DomainModel.Aggregate.OrderAggregate.ServiceOrder serviceOrder, int version, int? merchantId)
        {
            if (serviceOrder == null) return;
            if (serviceOrder.ServiceType == null) return;

            // Takes the first non-deleted service property for the order's service type,
            // eager-loading the product, prices and reward configurations that ServiceName and
            // GetRewardInfo read later.
            var serviceProperty = Ioc.Kernel.Get<IServicePropertyRepository>().All
                .Include(x => x.ServiceProduct)
                .Include(x => x.ServicePropertyPrices)
                .Include(x => x.RewardConfigurations)
                .FirstOrDefault(x => x.IsDelete == false && x.ServiceTypeId == serviceOrder.ServiceType.Id);

            if (serviceProperty == null) return;
            this.OrderId = serviceOrder.Id.ToString();
            this.OrderCode = serviceOrder.OrderCode;
            this.CreateTime = Utility.ConvertDateTime(serviceOrder.CreateTime);
            // Older clients (version below 270) get WaitComplete and WaitForService reported as
            // Ongoing; GetHashCode on an enum yields its underlying integer, so the status is sent
            // as a numeric string.
            this.OrderStatus = (serviceOrder.Status == DomainModel.Enum.OrderStatusEnum.WaitComplete || serviceOrder.Status == DomainModel.Enum.OrderStatusEnum.WaitForService) && version < 270 ? DomainModel.Enum.OrderStatusEnum.Ongoing.GetHashCode().ToString() : serviceOrder.Status.GetHashCode().ToString();
            this.IsPayOff = serviceOrder.IsPayOff ? "1" : "0";
            this.IsPayOffline = serviceOrder.IsPayOffline ? "1" : "0";

            //外卖没有地址,重新赋值
            var serviceLat = "";
            var serviceLng = "";
            CustomOrderAddress orderAddress = null;
            var servicePropertyPrice = OrderHelper.GetOrderServicePropertyPrice(serviceOrder, out orderAddress);
            DomainModel.Aggregate.Worker worker = null;
            if (serviceOrder.ServiceProviderType == UserTypeEnum.Worker)
            {
                // The lookup uses ServiceProviderId for a worker-provided order and
                // AssignedToWorker otherwise. Calling .Value throws if ServiceProviderId is null;
                // an order with no AssignedToWorker leaves the worker null.
                worker = Ioc.Kernel.Get<IWorkerRepository>().All.FirstOrDefault(o => o.UserId == serviceOrder.ServiceProviderId.Value);
            }
            else if (serviceOrder.AssignedToWorker.HasValue)
            {
                worker = Ioc.Kernel.Get<IWorkerRepository>().All.FirstOrDefault(o => o.UserId == serviceOrder.AssignedToWorker.Value);
            }
            // This is the worker's own service entry for this order's service type; it is null
            // when no worker was found or the worker does not offer the type, which forces the
            // negotiable-price branch below.
            var workerService = worker?.Services?.FirstOrDefault(o => o.ServiceTypeId == serviceOrder.ServiceType.Id);
            // A null quantity is shown as "1", and the arithmetic below also treats a missing
            // Total as 1.
            this.Total = serviceOrder.Total?.ToString() ?? "1";

            // The fixed-price branch needs both a worker service entry and a price of type One;
            // for example, a worker price of 50 and a Total of 3 give a TotalPrice of "150" and
            // _price 150.
            if (workerService != null && servicePropertyPrice != null && servicePropertyPrice.PriceType == ServicePriceTypeEnum.One)
            {
                this.Price = workerService.Price.ToString();
                this.TotalPrice = (Convert.ToDecimal(this.Price) * Convert.ToDecimal(this.Total)).ToString();
                this.IsNegotiable = "0";
                _price = Convert.ToDecimal(this.Price) * Convert.ToDecimal(this.Total);

                // 返回开门金
                if (serviceOrder.Status == OrderStatusEnum.WaitForService && serviceOrder.WxOrderMerchantId == 0)
                {                    
                    // The door-opening reward is looked up only for fixed-price orders still
                    // waiting for service that have WxOrderMerchantId 0, using _price as the
                    // amount.
                    this.SetStartDoorRewardInfo = OrderHelper.GetRewardInfo(serviceProperty.RewardConfigurations, RewardTriggerEnum.SetStartDoorEvent, UserTypeEnum.Worker, _price);
                }
            }
            else
            {
                IsNegotiable = "1";
                // The starting price is never below 1: a missing price or a DefaultPrice of 0
                // shows as 1.
                StartingPrice = Math.Max(servicePropertyPrice?.DefaultPrice ?? 0, 1).ToAppDisplay();
                TotalPrice = serviceOrder.TotalPrice?.ToString();
                // The unit price is derived from the order total, e.g. TotalPrice 120 with Total 3
                // gives 40; without a TotalPrice both Price and TotalPrice stay null.
                Price = serviceOrder.TotalPrice.HasValue ? (serviceOrder.TotalPrice.Value / (decimal)(serviceOrder.Total ?? 1)).ToAppDisplay() : null;
                _price = serviceOrder.TotalPrice ?? 0;
            }
            this.UnitName = servicePropertyPrice?.UOM?.UnitName;
            this.CompleteTime = serviceOrder.FinishTime.HasValue ? Utility.ConvertDateTime(serviceOrder.FinishTime.Value) : null;
            this.ClientId = serviceOrder.Client.UserId.ToString();
            this.ClientName = serviceOrder.Client.NickName;
            
            // The client picture is set only when both the path prefix and the picture name are
            // non-empty; otherwise ClientPic stays null.
            if (!string.IsNullOrEmpty(PicturePath.HeadPicturePathFor1x1) && !string.IsNullOrEmpty(serviceOrder.Client.HeadPortrait?.Name))
                this.ClientPic = Path.Combine(PicturePath.HeadPicturePathFor1x1, serviceOrder.Client.HeadPortrait?.Name);
            this.Contact = serviceOrder.Contact;
            this.Gender = serviceOrder.Gender.GetHashCode().ToString();
            this.PhoneNumber = serviceOrder.PhoneNumber;
            this.ServiceAddress1 = serviceOrder.ServiceAddress1_OneTime;
            this.ServiceAddress1_Lat = serviceOrder.ServiceAddressLat_OneTime;
            this.ServiceAddress1_Lng = serviceOrder.ServiceAddressLng_OneTime;
           
            this.ServiceAddress2 = serviceOrder.ServiceAddress2_OneTime;
            this.CancelTime = serviceOrder.CancelTime.HasValue ? Utility.ConvertDateTime(serviceOrder.CancelTime.Value) : null;
            // Service.Price takes Price as it is now, so clearing Price later for confirmed orders
            // does not change this copy.
            this.Service = new OrderService()
            {
                ServiceId = serviceOrder.ServiceType.Id.ToString(),
                ServiceName = serviceProperty.ServiceProduct == null ? serviceProperty.Name : serviceProperty.ServiceProduct.Name == serviceProperty.Name ? serviceProperty.Name : $"{serviceProperty.ServiceProduct.Name}：{serviceProperty.Name}",
                Content = serviceOrder.ServiceContent,
                Pictures = serviceOrder.Pictures?.Select(t => new Picture()
                {
                    PictureId = t.Id.ToString(),
                    SmallPIc = $"{PicturePath.ServicePicturePath}{t.Name.Replace('\\', '/')}",
                    HqPic = $"{PicturePath.ServicePicturePath}{t.Name.Replace('\\', '/')}",
                }).ToList(),
                Price = Price
            };
            // A missing service start time falls back to the current time, so this field is never
            // null after the early returns.
            this.ServiceStartAt = serviceOrder.ServiceStartAt.HasValue ? Utility.ConvertDateTime(serviceOrder.ServiceStartAt.Value) : Utility.ConvertDateTime(DateTime.Now);
            this.Activity = serviceOrder.Activity == null
                ? null
                : new ActivityResponse(serviceOrder.Activity);

            this.CanChangePrice = serviceOrder.CanWorkerChangePrice().IsSuccess ? "1" : "0";
            this.OrderType = serviceOrder.OrderType.GetHashCode().ToString();
            // Set to "1" only when the provider type is Merchant, whatever the merchantId
            // argument.
            this.IsMerchantWorker = serviceOrder.ServiceProviderType == UserTypeEnum.Merchant ? "1" : "0";
            double distance = 0;
            // Distance is computed only when all four coordinates are non-empty. serviceLat and
            // serviceLng are empty here, so distance stays 0.
            if (!string.IsNullOrEmpty(serviceLat) && !string.IsNullOrEmpty(serviceLng) && !string.IsNullOrEmpty(serviceOrder.ServiceAddressLat_OneTime) && !string.IsNullOrEmpty(serviceOrder.ServiceAddressLng_OneTime))
            {
                distance = GPSHelper.GetDistance(serviceOrder.ServiceAddressLat_OneTime, serviceOrder.ServiceAddressLng_OneTime, serviceLat, serviceLng);
            }
            else
            {
                distance = 0;
            }
            var metric = distance * 1000; //换算成米
            // Under 100 m shows "100米", under 1 km shows rounded metres (e.g. 456.2 m shows
            // "457米"), otherwise kilometres to one decimal (2.34 km shows "2.3公里").
            if (metric < 100)
                this.Distance = "100米";
            else if (metric < 1000)
                this.Distance = $"{Math.Round(metric + 0.5)}米";
            else
                this.Distance = $"{distance.ToString("0.0")}公里";
            if (serviceOrder.Status == OrderStatusEnum.WaitConfirm || serviceOrder.Status == OrderStatusEnum.Comfirmed)
            {
                // Complaint info is loaded only for WaitConfirm or Comfirmed orders;
                // ComplainContents is stored comma-separated and split into a list.
                var complaint = Ioc.Kernel.Get<IComplaintRecordRepository>().First(x => !x.IsDelete && x.OrderId == serviceOrder.Id);
                if (complaint != null)
                {
                    this.Complaint = new ComplaintRecordResponse
                    {
                        ApplicationFormsStatus = complaint.ApplicationFormsStatus.HasValue ? complaint.ApplicationFormsStatus.Value.GetHashCode().ToString() : "0",
                        ComplainContents = complaint.ComplainContents.Split(',').ToList(),
                        PunishAmount = complaint.PunishAmount.HasValue ? complaint.PunishAmount.Value.ToString() : "0",
                        SupplementarReason = complaint.SupplementarReason
                    };
                }
            }

            // 商户端是不需要计算金额的  只有师傅可以点进订单详情去接单
            if (!merchantId.HasValue && serviceOrder.TotalPrice != null)
            {
                // With no worker service entry, spPrice is 0 and priceType is null, so refunds
                // count at face value and the income recalculation gets 0 and null.
                var spPrice = workerService?.Price ?? 0;
                var priceType = workerService?.PriceType;
                decimal refundAmount = 0;
                decimal lostIncome = 0;
                // 计算退款金额
                serviceOrder.Refunds?.Where(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Passed)?.ToList()?.ForEach(x =>
                {
                    decimal origTotalPrice = serviceOrder.TotalPrice.Value;
                    decimal refundMoney = 0;
                    lostIncome += x.LostIncome;
                    if (priceType == ServicePriceTypeEnum.One)
                    {
                        // For fixed pricing the refund is converted to the worker's price:
                        // TotalPrice 150 and Total 3 give a unit of 50, a refund of 100 covers 2
                        // units, and with spPrice 40 it counts as 80.
                        refundMoney = (x.RefundAmount / (origTotalPrice / (decimal)(serviceOrder.Total ?? 1))) * spPrice;
                    }
                    else
                    {
                        refundMoney = x.RefundAmount;
                    }
                    refundAmount += refundMoney;
                });

                this.RefundMoney = refundAmount.ToAppDisplay();
                if (serviceOrder.Status == OrderStatusEnum.WaitConfirm || serviceOrder.Status == OrderStatusEnum.Comfirmed)
                {
                    // Confirmed orders report the recorded settlement amount, or "0" when none is
                    // found, and drop Price and _price.
                    var settle = Ioc.Kernel.Get<IWorkerSettlementRepository>().First(x => !x.IsDelete && x.Order.Id == serviceOrder.Id);
                    var orderProviderIncome = settle?.SettlementAmount;
                    this.OrderProviderIncome = orderProviderIncome == null ? "0" : orderProviderIncome.Value.ToAppDisplay();
                    this.Price = null;
                    this._price = 0;
                }
                else
                {
                    // 计算订单师傅收入
                    var action = Ioc.Kernel.Get<ServiceOrderProcessor>();
                    // A null result leaves OrderProviderIncome unset (null) for this order.
                    var income = action.ReCalculateServiceProviderIncome(serviceOrder, spPrice, priceType);
                    if (income != null)
                    {
                        income.ServiceProviderIncome += lostIncome; // 加上由流失单折算的收入
                        // A percentage applies when pricing is not fixed or the worker's
                        // calculation type is Rake; otherwise the recalculated income is shown as
                        // is.
                        if (priceType != ServicePriceTypeEnum.One || workerService?.PriceCalcuType == PriceCalcuTypeEnum.Rake)
                        {
                            // 佣金比例
                            var perc = serviceOrder.OrderPercentage?.ServiceProviderPercentage;
                            decimal percentage = 0;
                            // The order's own percentage is preferred, then the service type
                            // settle ratio and last the worker's Rake, both rounded to 2 places;
                            // for example, 0.8 applied to an income of 100 gives 80.00.
                            if (perc == null)
                            {
                                if (workerService?.ServiceTypeSettleRatio != null)
                                {
                                    var workerPerc = workerService.ServiceTypeSettleRatio.Value;
                                    percentage = Decimal.Round(workerPerc, 2);
                                }
                                else
                                {
                                    percentage = Decimal.Round(Convert.ToDecimal(worker.Rake), 2);
                                }


                            }
                            else
                            {
                                percentage = Convert.ToDecimal(perc.Value);
                            }
                            this.OrderProviderIncome = (Decimal.Round(percentage * income.ServiceProviderIncome, 2)).ToAppDisplay();
                        }
                        else
                        {
                            this.OrderProviderIncome = income.ServiceProviderIncome.ToAppDisplay();
                        }
                    }
                }
            }
            // Notes is always a list once past the early returns, empty when the order has none,
            // and sorted newest first.
            this.Notes = new List<NotesResponse>();
            if (serviceOrder.Notes != null && serviceOrder.Notes.Count > 0)
            {
                serviceOrder.Notes.OrderByDescending(x => x.CreateTime).ToList().ForEach(x => { this.Notes.Add(new NotesResponse { Content = x.Content, CreateTime = x.CreateTime }); });
            }
            this.OrderBtnInfo = new WorkerOrderBtnInfo(serviceOrder);
        }

        /// <summary> 骑手收入</summary>
        public string OrderProviderIncome { get; set; }

        /// <summary>距离</summary>
        public string Distance { get; set; }

        /// <summary>是否为商户订单 </summary>
        public string IsMerchantWorker { get; set; }

        /// <summary>退款金额</summary>
        public string RefundMoney { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        public string OrderType { get; set; }

        public string StartingPrice { get; set; }

        /// <summary>是否支持面议
        /// 
        /// 0 不支持面议
        /// 1 支持面议
        /// 
        /// </summary>
        public string IsNegotiable { get; set; }

        /// <summary>是否能够面议 0：不能改价 1：能够
        /// 
        /// </summary>
        public string CanChangePrice { get; set; }

        public ActivityResponse Activity { get; set; }

        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderId { get; set; }

        public string OrderCode { get; set; }

        public string CreateTime { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string OrderStatus { get; set; }

        /// <summary>订单支付方式 0现金支付 1线上支付
        /// false
        /// true
        /// </summary>
        public string IsPayOff { get; set; }

        /// <summary>订单客服是否线下支付 0:否 1：是
        /// 
        /// </summary>
        public string IsPayOffline { get; set; }

        public string Price { get; set; }

        public string Total { get; set; }

        public string TotalPrice { get; set; }

        public string UnitName { get; set; }

        public string CompleteTime { get; set; }

        public string ClientId { get; set; }

        public string ClientName { get; set; }

        public string ClientPic { get; set; }

        public OrderService Service { get; set; }

        public string Contact { get; internal set; }

        /// <summary>0：先生 1：女孩 2：不详
        /// 0 先生
        /// 1 女士
        /// 2 不祥
        /// </summary>
        public string Gender { get; internal set; }

        public string PhoneNumber { get; set; }

        public string ServiceAddress1 { get; set; }

        public string ServiceAddress1_Lat { get; set; }

        public string ServiceAddress1_Lng { get; set; }

        public string ServiceAddress2 { get; set; }

        public string CancelTime { get; set; }

        public string ServiceStartAt { get; set; }

        public List<NotesResponse> Notes { get; set; }
        /// <summary>投诉纪录
        /// 
        /// </summary>
        public ComplaintRecordResponse Complaint { get; set; }

        #region 计算订单价格用的临时变量

        /// <summary>
        /// Holds the order amount used for the reward lookup: unit price × quantity in the
        /// fixed-price branch, the order TotalPrice (or 0) otherwise, and reset to 0 for confirmed
        /// orders.
        /// </summary>
        protected decimal _price { get; set; }

        public RewardInfo SetStartDoorRewardInfo { get; set; }

        #endregion
    }
}
