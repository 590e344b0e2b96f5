/*
 * Builds the worker-facing detail view of a service order, turning nearly every value into a
 * display string, with flags written as "1"/"0" and enums as numeric strings. The constructor
 * fetches the service property, worker, complaint record, settlement record and reward
 * configurations from repositories resolved through Ioc.Kernel as it goes. Pricing follows one of
 * two paths: a fixed price taken from the worker's own service, or a negotiated price taken from
 * the order. Income, refund and reward figures are filled only when no merchantId is passed;
 * otherwise the money fields are cleared. If the order, its service type or a matching service
 * property is missing, construction stops early and every property keeps its default value.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using System;
using System.IO;
using System.Linq;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Repository.NewService;
using WebApiCommon.MethodExtension;
using WebApiCommon.ResponseBody;
using WebApiCommon;
using DomainModel.Repository;
using DomainModel.Service;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Aggregate.CouponAggregate;
using DomainModel.Aggregate.AuditAggregate;
using System.Collections.Generic;
using DomainModel.Common;
using System.Data.Entity;
using Ninject;
using BELVADEX.Caller.DI;

namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    public class OrderDetailResponse
    {
        /// <summary>
        /// version is the client version, compared against 270 for status mapping. A non-null
        /// merchantId hides income and prices. userType is passed only to the refund check.
        /// </summary>
        public OrderDetailResponse(DomainModel.Aggregate.OrderAggregate.ServiceOrder order, UserTypeEnum userType,
            int version, int? merchantId)
        {
            if (order == null)
                return;
            if (order.ServiceType == null)
                return;
            #region 为了过度 先
            // Takes the first non-deleted service property for the order's service type, eagerly
            // loading its product and prices through Entity Framework Include. It supplies the
            // ServiceType display name and the reward configurations used below.
            var serviceProperty = Ioc.Kernel.Get<IServicePropertyRepository>().All.Include(x => x.ServiceProduct).Include(x => x.ServicePropertyPrices)
                   .FirstOrDefault(x => x.IsDelete==false && x.ServiceTypeId == order.ServiceType.Id);
            if (serviceProperty == null)
                return;
            #endregion

            OrderId = order.Id.ToString();
            OrderCode = order.OrderCode;
            CreateTime = Utility.ConvertDateTime(order.CreateTime);
            ClientName = order.Client?.NickName;
            // The picture stays null when the client has no head portrait name; otherwise the name
            // is combined with the 1x1 head picture folder.
            ClientPicture = order.Client?.HeadPortrait?.Name == null ? null : Path.Combine(PicturePath.HeadPicturePathFor1x1, order.Client?.HeadPortrait?.Name ?? "");
            IsPayOff = order.IsPayOff ? "1" : "0";
            IsPayOffline = order.IsPayOffline ? "1" : "0";

            Meta meta=null;

            // The returned price definition may be null; its PriceType, DefaultPrice and UOM drive
            // the branch below and UnitName.
            var price = OrderHelper.GetOrderServicePropertyPrice(order,ref meta);

            DomainModel.Aggregate.Worker worker = null;
            // Worker providers are looked up by ServiceProviderId, whose .Value assumes it is set;
            // any other provider type uses the AssignedToWorker user id instead.
            if (order.ServiceProviderType == UserTypeEnum.Worker)
            {
                worker = Ioc.Kernel.Get<IWorkerRepository>().All.FirstOrDefault(o => o.UserId == order.ServiceProviderId.Value);
            }
            else
            {
                worker = Ioc.Kernel.Get<IWorkerRepository>().All.FirstOrDefault(o => o.UserId == order.AssignedToWorker);
            }
            // The worker's own offering for this service type; null when there is no worker or no
            // matching service, which sends the order down the negotiated path.
            var workerSer = worker?.Services?.FirstOrDefault(o=>o.ServiceTypeId == order.ServiceType.Id);
            
            // A missing quantity is reported as "1", and the same default of 1 is used in every
            // later division and multiplication by Total.
            Total = order.Total == null ? "1" : order.Total + "";
            // Fixed-price path: the unit price comes from the worker's service, not from the
            // order. For example, Price 80 and Total 3 give TotalPrice "240" and _price 240.
            if (workerSer != null && price != null&&price.PriceType == ServicePriceTypeEnum.Suit)
            {
                IsNegotiable = "0";
                Price = workerSer.Price + "";
                TotalPrice = (Convert.ToDecimal(Price) * Convert.ToDecimal(Total)).ToString();

                this._price = Convert.ToDecimal(Price) * Convert.ToDecimal(Total);
                #region 按价格成交的订单，需要检查是否达成返点规则
                // The start-door reward preview is computed only while the order waits for client
                // confirmation and WxOrderMerchantId is 0, using the fixed total in _price.
                if (order.Status == OrderStatusEnum.WaitingClientComfirm && order.WxOrderMerchantId == 0)
                {
                    SetStartDoorRewardInfo = OrderHelper.GetRewardInfo(serviceProperty.RewardConfigurations,
                        RewardTriggerEnum.StartDoor, UserTypeEnum.Worker, this._price);
                }
                #endregion
            }
            else
            {                
                IsNegotiable = "1";
                // StartingPrice has a floor of 1: a DefaultPrice of 0, or no price at all, shows
                // 1, while 50 shows 50.
                StartingPrice = Math.Max(price?.DefaultPrice ?? 0, 1).ToAppDisplay();
                TotalPrice = order.TotalPrice?.ToString();
                // The unit price is derived from the order total, so TotalPrice 300 and Total 3
                // give 100. A null TotalPrice leaves Price null and _price 0.
                Price = (order.TotalPrice / (Convert.ToDecimal(order.Total==null?1:order.Total)))?.ToAppDisplay();
                this._price = order.TotalPrice == null ? 0 : order.TotalPrice.Value;
            }

            UnitName = price?.UOM?.UnitName;
            // Joins the product and property names with a full-width colon, for example
            // "Cleaning：Deep". The property name is used alone when there is no product or the two
            // names are equal.
            ServiceType = serviceProperty.ServiceProduct == null ? serviceProperty.Name : (serviceProperty.ServiceProduct.Name == serviceProperty.Name ? serviceProperty.Name : (serviceProperty.ServiceProduct.Name + "：" + serviceProperty.Name));
            ServiceContent = order.ServiceContent;
            // Clients below version 270 see both WaitingWorkerAccept and WaitingClientComfirm
            // reported as Pending; newer clients get the real status value.
            OrderStatus = version < 270 ? (order.Status == OrderStatusEnum.WaitingWorkerAccept || order.Status == OrderStatusEnum.WaitingClientComfirm ? OrderStatusEnum.Pending.GetHashCode() + "" : order.Status.GetHashCode() + "") : (order.Status.GetHashCode() + "");
            OrderType = order.OrderType.GetHashCode() + "";
            if (order.Pictures != null)
            {
                OrderPic = order.Pictures.Select(pic => PicturePath.ServicePicturePath + pic.Name).ToList();
            }
            // Relies on the enum's numeric order. AcceptTime appears only once the status is past
            // WaitingWorkerAccept, and CompleteTime only once it is past InService.
            if (order.Status > OrderStatusEnum.WaitingWorkerAccept)
                AcceptTime = order.AcceptTime.HasValue ? Utility.ConvertDateTime(order.AcceptTime.Value) : null;
            if (order.Status > OrderStatusEnum.InService)
                CompleteTime = order.FinishTime.HasValue ? Utility.ConvertDateTime(order.FinishTime.Value) : null;
            ClientPhone = order.Client?.PhoneNumber;
            // Both flags come from the order's own rule checks and are reduced to "1" or "0" from
            // IsSuccess.
            CanChangePrice = order.CanWorkerChangePrice().IsSuccess ? "1" : "0";
            CanRefund = order.CanRefund(userType).IsSuccess ? "1" : "0";

            if (order.Status == OrderStatusEnum.Cancel)
                CancelTime = order.CancelTime.HasValue ? Utility.ConvertDateTime(order.CancelTime.Value) : null;

            Contact = order.Contact;
            // Casting to int first makes GetHashCode return that same integer, so Gender is the
            // enum's numeric value as a string.
            Gender = ((int)order.Gender).GetHashCode() + "";
            PhoneNumber = order.PhoneNumber;
            ServiceAddress1 = order.ServiceAddress1_OneTime;
            ServiceAddress1_Lat = order.ServiceAddressLat_OneTime;
            ServiceAddress1_Lng = order.ServiceAddressLng_OneTime;
            ServiceAddress2 = order.ServiceAddress2_OneTime;
            // Each coupon content's discount is truncated to long before summing. The result is
            // null when the order has no coupon or no contents.
            DiscountAmount = order.Coupon?.CouponContents?.Sum(r => (long)r.DiscountAmount.Amount).ToString();
            ServiceStartAt = order.ServiceStartAt.HasValue ? Utility.ConvertDateTime(order.ServiceStartAt.Value) : null;
            Activity = order.Activity == null ? null : new ActivityResponse(order.Activity);
            // Counts down 60 minutes from AcceptTime against local DateTime.Now, floored at 0. For
            // example, 25.5 minutes elapsed gives "34.5"; the value is not rounded.
            if (order.AcceptTime.HasValue)
                CountdownOfNegotiable = Math.Max(60 - ((DateTime.Now - order.AcceptTime.Value).TotalMinutes), 0) + "";
            else
                CountdownOfNegotiable = "60";
            // Set only for a successful payment record that has a PaidTime.
            PayOffTime = (order.PaymentRecord?.PaidTime != null && order.PaymentRecord.Status == PaymentStatusEnum.Success) ? Utility.ConvertDateTime(order.PaymentRecord.PaidTime.Value) : null;
            IsMerchantWorker = (order.ServiceProviderType == UserTypeEnum.Merchant ? "1" : "0");
            DepartureTime = order.DepartureTime.HasValue ? Utility.ConvertDateTime(order.DepartureTime.Value) : null;
            ArrivalTime = order.ArrivalTime.HasValue ? Utility.ConvertDateTime(order.ArrivalTime.Value) : null;
            if (order.Status == OrderStatusEnum.Finished || order.Status == OrderStatusEnum.Complaint)
            {
                // Only finished or complained orders look up a non-deleted complaint record. Its
                // comma-separated contents become a list.
                var record =
                    Ioc.Kernel.Get<IComplaintRecordRepository>().First(
                        x => !x.IsDelete && x.OrderId == order.Id);
                if (record != null)
                {
                    this.Complaint = new ComplaintRecordResponse {
                        ApplicationFormsStatus = record.ApplicationFormsStatus == null ? "0" : record.ApplicationFormsStatus.Value.GetHashCode() + "",
                        ComplainContents = record.ComplainContents.Split(',').ToList(),
                        PunishAmount = record.PunishAmount?.ToString(), SupplementarReason = record.SupplementarReason
                    };
                }
            }
            // Without a merchantId the view is built for the worker, so provider income, refunds
            // and rewards are included.
            if (merchantId == null)
            {
                if (order.TotalPrice != null)
                {
                    var priceType = workerSer?.PriceType;
                    var spPrice = workerSer?.Price ?? 0;
                    RefoundInfo = new List<RefoundResponse>();
                    decimal lostIncome = 0;
                    // Only non-deleted, agreed refunds are used, so each entry's Status is always
                    // "1". Their LostIncome is summed for the income recalculation. With Suit
                    // pricing a refund is rescaled from the order's unit price to the worker's
                    // price. For example, RefundAmount 100, TotalPrice 300, Total 3 and spPrice 80
                    // give 100 / 100 × 80 = 80.
                    order.Refunds?.Where(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Agree)?.ToList()?.ForEach(x =>
                    {
                        var totalPrice = order.TotalPrice.Value;
                        decimal refundMoney = 0;
                        lostIncome +=x.LostIncome;
                        if (priceType==ServicePriceTypeEnum.Suit)
                        {
                            refundMoney = x.RefundAmount / (totalPrice / (decimal)(order.Total ?? 1)) * spPrice;
                        }
                        else
                        {
                            refundMoney = x.RefundAmount;
                        }
                        RefoundInfo.Add(new RefoundResponse() { Status = x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Agree ? "1" : "0", Money = refundMoney.ToAppDisplay() });
                    });

                    // Settled orders show the stored settlement amount, or "0" if none is found,
                    // and clear Price and _price.
                    if (order.Status == OrderStatusEnum.Finished || order.Status == OrderStatusEnum.Complaint)
                    {
                        var record = Ioc.Kernel.Get<IWorkerSettlementRepository>().First(x => !x.IsDelete && x.Order.Id == order.Id);
                        OrderProviderIncome = (record?.SettlementAmount == null ? "0" : ((decimal)record?.SettlementAmount).ToAppDisplay());
                        Price = null;
                        this._price = 0;
                    }
                    else
                    {
                        //未结算的订单 重新计算达人实际到账
                        var service = Ioc.Kernel.Get<ServiceOrderProcessor>();
                        // Unsettled orders have their income recomputed from the worker's price
                        // and price type. Lost income from agreed refunds is then added back.
                        var incomeResult = service.ReCalculateServiceProviderIncome(order, spPrice, priceType);
                        if (incomeResult != null)
                        {
                            incomeResult.ServiceProviderIncome += lostIncome;
                            // Non-Suit or Range-calculated services apply a percentage to the
                            // recomputed income. The order's recorded percentage comes first, then
                            // the service's settle ratio, then the worker's Rake, the last two
                            // rounded to 2 places. For example, a rate of 0.8 on 250 gives 200.00.
                            if (priceType != ServicePriceTypeEnum.Suit || workerSer?.PriceCalcuType == DomainModel.Enum.PriceCalcuTypeEnum.Range)
                            {
                                var percentage = order.OrderPercentage?.ServiceProviderPercentage;
                                decimal per = 0;
                                if (percentage == null)
                                {

                                    if (workerSer?.ServiceTypeSettleRatio != null)
                                    {
                                        var _per = (decimal)workerSer.ServiceTypeSettleRatio;
                                        per = Math.Round(_per,2);
                                    }
                                    else
                                    {
                                        per = Math.Round(Convert.ToDecimal(worker.Rake),2);
                                    }

                                }
                                else
                                {
                                    per = Convert.ToDecimal(percentage.Value);
                                }
                                OrderProviderIncome = (Math.Round(per * incomeResult.ServiceProviderIncome,2)).ToAppDisplay();
                            }
                            else
                            {
                                // Suit services with any other calculation type show the
                                // recomputed income as is.
                                OrderProviderIncome = incomeResult.ServiceProviderIncome.ToAppDisplay();
                            }
                        }
                    }
                }

                // Collects the normal and start-door reward ids stored on the order so both can be
                // fetched in one query.
                var ids = new List<int>();

                if (order.RewardId.HasValue)
                {
                    ids.Add(order.RewardId.Value);
                }

                /* 如果是按现价成交的订单，在完结订单接口调用时，业绩已计算，可直接显示。 */
                
                if (order.StartDoorRewardId.HasValue)
                {
                    ids.Add(order.StartDoorRewardId.Value);
                }
             
                if (ids.Count > 0)
                {
                    // Each non-deleted reward fills the slot for its trigger type; if several
                    // share a trigger, the last one enumerated wins.
                    var rewards = Ioc.Kernel.Get<IRewardConfigurationRepository>().Find(x => !x.IsDelete && ids.Contains(x.ID));

                    foreach(var reward in rewards)
                    {
                        if (reward.RewardTrigger == RewardTriggerEnum.Normal)
                        {
                            RewardInfo = new WebApiCommon.ResponseBody.Order.RewardInfo { Amount = reward.Amount + "", Id = reward.ID + "" };
                        }
                        else if (reward.RewardTrigger == RewardTriggerEnum.StartDoor)
                        {
                            StartDoorRewardInfo = new WebApiCommon.ResponseBody.Order.RewardInfo { Amount = reward.Amount + "", Id = reward.ID + "" };
                        }
                    }
                }
            }
            else
            {
                // Merchant requests never expose provider income or prices.
                OrderProviderIncome = null;
                Price = null;
                TotalPrice = null;
            }

            // Notes is never null; notes are listed newest first.
            Notes = new List<NotesResponse>();
            if (order.Notes != null && order.Notes.Count > 0)
            {
                order.Notes.OrderByDescending(x => x.CreateTime).ToList().ForEach(x =>
                {
                    Notes.Add(new NotesResponse()
                    {
                        Content = x.Content,
                        CreateTime = x.CreateTime
                    });
                });
            }

            // The worker's action buttons are derived from the order alone.
            OrderBtnInfo = new WorkerOrderBtnInfo(order);
        }

        public WorkerOrderBtnInfo OrderBtnInfo { get; set; }
        /// <summary>
        /// The provider's income as a display string. It is null for merchant requests and for
        /// orders without a TotalPrice.
        /// </summary>
        public string OrderProviderIncome { get; set; }
        public string DepartureTime { get; set; }
        public string ArrivalTime { get; set; }
        public string IsMerchantWorker { get; set; }
        /// <summary>
        /// 线上支付时间
        /// </summary>
        public string PayOffTime { get; set; }
        /// <summary>
        /// 议价订单倒计时，单位（min）
        /// </summary>
        public string CountdownOfNegotiable { get; set; }
        /// <summary>
        /// 是否议价（0否，1是）
        /// </summary>
        public string IsNegotiable { get; set; }
        /// <summary>
        /// 达人议价订单起拍价
        /// </summary>
        public string StartingPrice { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string DiscountAmount { get; set; }
        /// <summary>
        /// Contact and Gender have internal setters, so only this assembly can change them after
        /// construction.
        /// </summary>
        public string Contact { get; internal set; }
        public string Gender { get; internal set; }
        public string PhoneNumber { get; set; }
        public string ServiceAddress1 { get; set; }
        public string ServiceAddress1_Lat { get; set; }
        public string ServiceAddress1_Lng { get; set; }
        public string ServiceAddress2 { get; set; }
        public string OrderId { get; set; }
        public string OrderCode { get; set; }
        public string OrderType { get; set; }
        public string CreateTime { get; set; }
        public string ClientName { get; set; }
        public string ClientPicture { get; set; }
        public string IsPayOff { get; set; }
        public string IsPayOffline { get; set; }
        /// <summary>
        /// Unit price; cleared for settled orders and merchant requests.
        /// </summary>
        public string Price { get; set; }
        public string Total { get; set; }
        public string TotalPrice { get; set; }
        public string UnitName { get; set; }
        public string ServiceType { get; set; }
        public string ServiceContent { get; set; }
        public List<string> OrderPic { get; set; }
        public string AcceptTime { get; set; }
        public string CompleteTime { get; set; }
        public string ClientPhone { get; set; }
        public string OrderStatus { get; set; }
        /// <summary>
        /// Null unless the worker view is built for an order with a TotalPrice.
        /// </summary>
        public List<RefoundResponse> RefoundInfo { get; set; }
        public ActivityResponse Activity { get; set; }
        public string CanChangePrice { get; set; }
        public string CanRefund { get; set; }
        public string CancelTime { get; set; }
        public string ServiceStartAt { get; set; }
        public List<NotesResponse> Notes { get; set; }
        public ComplaintRecordResponse Complaint { get; set; }
        public WebApiCommon.ResponseBody.Order.RewardInfo RewardInfo { get; set; }
        public WebApiCommon.ResponseBody.Order.RewardInfo StartDoorRewardInfo { get; set; }
        /// <summary>
        /// The reward the worker would earn at the start door, previewed before confirmation;
        /// StartDoorRewardInfo holds the reward already linked to the order.
        /// </summary>
        public WebApiCommon.ResponseBody.Order.RewardInfo SetStartDoorRewardInfo { get; set; }

        /// <summary>
        /// Decimal order amount: the fixed total or the negotiated TotalPrice (0 when null), reset
        /// to 0 for settled orders. It feeds the start-door reward preview.
        /// </summary>
        protected decimal _price { get; set; }
    }
}
