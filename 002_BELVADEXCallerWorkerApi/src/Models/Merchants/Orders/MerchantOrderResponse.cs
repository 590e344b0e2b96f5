/*
 * Builds the merchant-side view of one service order, flattening a ServiceOrder and its service
 * property into strings, flags and small nested objects for a Web API response. The constructor
 * reads the order first, then works out price and quantity from the order's price entry and the
 * provider's merchant service. It then fills refunds, worker, payment, countdown, income, rewards,
 * notes, buttons, WeChat payment and deposit data. Along the way it pulls merchants, workers,
 * settlements, reward configurations and a ServiceOrderProcessor from the Ioc kernel. Some values
 * set early, such as Price, RefundInfo and RefundMoney, are overwritten by later steps, so the
 * order of the blocks decides the final output.
 */
using System.Collections.Generic;
using DomainModel.Aggregate.AuditAggregate;
using System.Linq;
using BELVADEX.Caller.WorkerApi.Models.Order;
using System;
using System.Data.Entity;
using Ninject;
using DomainModel.Aggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Repository;
using DomainModel.Service;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using WebApiCommon;
using WebApiCommon.ResponseBody;
using WebApiCommon.MethodExtension;
using System.IO;
using WebApiCommon.ResponseBody.Order;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// Boolean-like fields are sent as "1"/"0" strings, and numbers and times are sent as text.
    /// </summary>
    public class MerchantOrderResponse
    {
        /// <summary>
        /// Leaves every property at its default of null; the mapping constructor chains to it
        /// before filling anything.
        /// </summary>
        public MerchantOrderResponse()
        {
        }

        /// <summary>
        /// Maps an order and its service property to the response; newService must be non-null
        /// whenever the order has a service type, because its names are read without checks.
        /// </summary>
        public MerchantOrderResponse(ServiceOrder serviceOrder, ServiceProperty newService, int version)
            : this()
        {
            // A null order or an order without a service type ends the mapping here, so every
            // property stays null.
            if (serviceOrder == null) return;
            if (serviceOrder.ServiceType == null) return;
            OrderId = serviceOrder.Id.ToString();
            OrderCode = serviceOrder.OrderCode;
            CreateTime = serviceOrder.CreateTime.ConvertDateTime();
            // Offline-paying and waiting-for-pay-off orders are reported with the Confirmed status
            // number; every other status is sent as its own numeric value.
            OrderStatus =
                ((serviceOrder.Status == OrderStatusEnum.PayingOffline ||
                  serviceOrder.Status == OrderStatusEnum.WaitingPayOff)
                    ? OrderStatusEnum.Confirmed.GetHashCode()
                    : serviceOrder.Status.GetHashCode()).ToString();
            IsPayOff = serviceOrder.IsPayOff ? "1" : "0";
            IsPayOffline = serviceOrder.IsPayOffline ? "1" : "0";
            Contact = serviceOrder.Contact;
            // Casting to int and taking GetHashCode yields the same integer, so the gender is sent
            // as its numeric enum value.
            Gender = ((int)serviceOrder.Gender).GetHashCode().ToString();
            PhoneNumber = serviceOrder.PhoneNumber;
            ServiceAddress1 = serviceOrder.ServiceAddress1_OneTime;
            ServiceAddress1_Lat = serviceOrder.ServiceAddressLat_OneTime;
            ServiceAddress1_Lng = serviceOrder.ServiceAddressLng_OneTime;
            ServiceAddress2 = serviceOrder.ServiceAddress2_OneTime;
            // Backslashes in picture names become forward slashes so they join the picture base
            // path as a URL; both the small and HQ entries point at the same file.
            Service = new OrderService
            {
                ServiceId = serviceOrder.ServiceType.Id.ToString(),


                ServiceName = newService.ServiceProduct != null ? newService.ServiceProduct.Name == newService.Name ? newService.Name : newService.ServiceProduct.Name + "：" + newService.Name : newService.Name ,



                Content = serviceOrder.ServiceContent,
                Pictures = serviceOrder.Pictures?.Select(t => new Picture
                {
                    PictureId = t.Id.ToString(),
                    SmallPIc = PicturePath.ServicePicturePath + t.Name.Replace('\\', '/'),
                    HqPic = PicturePath.ServicePicturePath + t.Name.Replace('\\', '/')
                }).ToList()
            };

            MerchantService merchantService;
            string priceDisplay = string.Empty, totalPriceDisplay = string.Empty;
            ServicePropertyPrice sp;

            #region 初始化服务价格与服务数量

            Meta meta = null;
            // sp is the order's price entry; it may be null, and every later use of it is
            // null-tolerant.
            sp = OrderHelper.GetOrderServicePropertyPrice(serviceOrder, ref meta);

            // Include loads the merchant's services in the same query, so the lookup of the
            // merchant service for the order's service type runs in memory.
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.Services)
                .FirstOrDefault(o => o.UserId == serviceOrder.ServiceProviderId.Value);
            merchantService =
                merchant?.Services.FirstOrDefault(o => o.ServiceTypeId == serviceOrder.ServiceType.Id);

            #endregion
            // The fixed-price branch is taken only when both the merchant service and a
            // fixed-price entry exist; anything else is handled as a negotiable price.
            if (merchantService != null &&
                (sp != null && sp.PriceType == ServicePriceTypeEnum.FixedPrice))
            {
                priceDisplay = merchantService.Price.ToString();
                Total = serviceOrder.Total == null ? "1" : serviceOrder.Total.Value + "";
                // Total price is unit price times quantity, with a missing quantity counted as 1:
                // merchant price 50 and Total 3 give "150".
                totalPriceDisplay = (Convert.ToDecimal(priceDisplay) * Convert.ToDecimal(Total)).ToString();
                Price = priceDisplay;
                TotalPrice = totalPriceDisplay;
                IsNegotiable = "0";
            }
            else
            {
                // The starting price is the entry's default price but never below 1, so a missing
                // entry or a default of 0.5 both show 1.
                StartingPrice = Math.Max(sp?.DefaultPrice ?? 0, 1).ToAppDisplay();
                IsNegotiable = "1";
                Total = serviceOrder.Total == null ? "1" : serviceOrder.Total.Value + "";
                // Unit price is the stored total divided by the quantity: TotalPrice 300 with
                // Total 3 gives 100; with no total price the unit price stays null.
                Price =
                    serviceOrder.TotalPrice == null
                        ? null
                        : (serviceOrder.TotalPrice / (decimal)(serviceOrder.Total ?? 1)).Value.ToAppDisplay();
                TotalPrice = serviceOrder.TotalPrice == null ? null : serviceOrder.TotalPrice.ToString();
            }
            // The service block keeps this unit price even if Price is cleared later for paid or
            // refunded orders.
            Service.Price = Price;


            UnitName = sp != null ? sp.UOM?.UnitName : null;
            CompleteTime = serviceOrder.FinishTime?.ConvertDateTime();
            CancelTime = serviceOrder.CancelTime?.ConvertDateTime();
            ServiceStartAt = serviceOrder.ServiceStartAt?.ConvertDateTime();
            // Whether the merchant may change the price depends on the order's own rules and the
            // entry's price type, which is null when there is no entry.
            CanChangePrice = serviceOrder.CanMerchantChangePrice(sp?.PriceType).IsSuccess ? "1" : "0";

            OrderType = ((int)serviceOrder.OrderType).GetHashCode().ToString();

            //意向金退款申请
            var orders = serviceOrder.Refunds?.Where(
                a =>
                    a.IsDelete == false &&
                    (a.ApplicationFormsStatus == ApplicationFormsStatusEnum.WaitingForAudit ||
                     a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Ratification ||
                     a.ApplicationFormsStatus == ApplicationFormsStatusEnum.ToBeConfined)).OrderBy(x => x.ApplicationFormsCreateDate);
            // Refunds are kept when not deleted and waiting for audit, ratified or to be
            // confirmed, oldest first; RefundMoney is the sum of the ratified ones, or "" when
            // none are ratified.
            if (orders != null && orders.Count() > 0)
            {
                var rs = orders.Where(x => x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Ratification);
                RefundMoney = rs.Count() > 0 ? rs.Sum(x => x.RefundAmount).ToAppDisplay() : "";
            }

            //签约人
            if (serviceOrder.AssignedToWorker.HasValue)
            {
                // The worker is matched by user id against the assigned worker, skipping deleted
                // workers.
                var worker = Ioc.Kernel.Get<IWorkerRepository>().First(x=>!x.IsDelete && x.UserId==serviceOrder.AssignedToWorker);
                if (worker != null)
                    Worker = new MerchantWorkerInfoDetail()
                    {
                        Name = worker.Name,
                        WorkerId=worker.Id.ToString()
                    };
            }
           

            //折扣金
            DiscountAmount = serviceOrder.Coupon?.CouponContents?.Sum(r=>(Int64)r.DiscountAmount.Amount).ToString();

            // The avatar path is only built when the client has a head portrait name; otherwise it
            // is null.
            ClientPicture = serviceOrder.Client?.HeadPortrait?.Name == null ? null
                        : Path.Combine(PicturePath.HeadPicturePathFor1x1, serviceOrder.Client.HeadPortrait.Name.Replace('\\', '/') ?? "");
            // This compares enum values, so the accept time is shown only for statuses ordered
            // after Canceled.
            if (serviceOrder.Status > OrderStatusEnum.Canceled)
                AcceptTime = serviceOrder.AcceptTime?.ConvertDateTime();

            // RefundInfo here lists only ratified refunds, so each entry has Status "1"; it is
            // rebuilt below when the order has a total price.
            CanRefund = serviceOrder.CanRefund(BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Merchant).IsSuccess ? "1" : "0";
            RefundInfo =
                orders?.Where(r => r.ApplicationFormsStatus == ApplicationFormsStatusEnum.Ratification)
                    .Select(t => new RefundResponse
                    {
                        Status = t.ApplicationFormsStatus == ApplicationFormsStatusEnum.Ratification ? "1" : "0",
                        Money = t.RefundAmount.ToString()
                    }).ToList();
            Activity = serviceOrder.Activity == null
                ? null
                : new ActivityResponse(serviceOrder.Activity);
            // Pay-off time is shown only when the payment record has a paid time and its status is
            // Paid.
            PayOffTime =
                serviceOrder.PaymentRecord?.PaidTime != null &&
                serviceOrder.PaymentRecord.Status == PaymentStatusEnum.Paid
                    ? serviceOrder.PaymentRecord.PaidTime.Value.ConvertDateTime()
                    : null;

            //议价剩余时间
            if (serviceOrder.AcceptTime != null) CountdownOfNegotiable = Math.Max(60.0 - (DateTime.Now - serviceOrder.AcceptTime.Value).TotalMinutes, 0).ToString();
            else
                CountdownOfNegotiable = "60";

            //重新计算退款金额与服务商收益
            if (serviceOrder.TotalPrice != null)
            {
                // Refunds and provider income are recomputed against the merchant's own price; a
                // missing merchant service gives a null price type and a price of 0.
                var priceType=merchantService?.PriceType;
                var spPrice = merchantService?.Price ?? 0;
                RefundInfo = new List<RefundResponse>();
                decimal refundAmount = 0, lostIncome = 0;
                // Only non-deleted ratified refunds count; each one's lost income is added to a
                // running total used for the income below.
                serviceOrder.Refunds?.Where(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Ratification)?.ToList()
                    ?.ForEach(x =>
                    {
                        var total = serviceOrder.TotalPrice.Value;
                        lostIncome += x.LostIncome;
                        decimal teaServicePrice = 0;
                        if (priceType == ServicePriceTypeEnum.FixedPrice)
                        {
                            // For fixed prices the refund is converted to units and then valued at
                            // the merchant price: TotalPrice 300, Total 3, refund 200 gives 2
                            // units, times a merchant price of 80, so 160.
                            teaServicePrice = x.RefundAmount / (total / (decimal)(serviceOrder.Total ?? 1)) *
                                              spPrice;
                        }
                        else
                        {
                            teaServicePrice = x.RefundAmount;
                        }
                        RefundInfo.Add(
                            new RefundResponse
                            {
                                Status = x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Ratification ? "1" : "0",
                                Money = teaServicePrice.ToAppDisplay()
                            });
                        refundAmount += teaServicePrice;
                    });
                // A zero refund total clears RefundMoney to null, replacing the "" or sum set
                // earlier.
                RefundMoney = refundAmount == 0 ? null : refundAmount.ToAppDisplay();
                // Paid or refunded orders take income from the settlement record, "0" when none
                // exists, and hide the unit price.
                if (serviceOrder.Status == OrderStatusEnum.Paid ||
                    serviceOrder.Status == OrderStatusEnum.Refunded)
                {
                    var settlement =
                        Ioc.Kernel.Get<IMerchantSettlementRepository>()
                            .First(x => !x.IsDelete && x.Order.Id == serviceOrder.Id);
                    var income = settlement?.SettlementAmount;
                    OrderProviderIncome = !income.HasValue ? "0" : income.Value.ToAppDisplay();
                    Price = null;
                }
                else
                {
                    // Other statuses recompute the provider income from the order, the merchant
                    // price and the price type.
                    var allIncome = Ioc.Kernel.Get<ServiceOrderProcessor>()
                        .ReCalculateServiceProviderIncome(serviceOrder, spPrice, priceType);
                    if (allIncome != null)
                    {
                        // The lost income from ratified refunds is added back before any
                        // commission split.
                        allIncome.ServiceProviderIncome += lostIncome;//需要把爽约的金额加上去
                        // 计算服务商收益
                        // 1. 服务商（按次服务）
                        // 1.1. 账期计算方式为“未完成阶段计算”的 && 用户未选择微信支付
                        if (serviceOrder.WxOrderMerchantId == 0
                            && (priceType != ServicePriceTypeEnum.FixedPrice || merchantService?.PriceCalcuType == PriceCalcuTypeEnum.NotCompleteStageCalcu))
                        {
                            var percentage = serviceOrder.OrderPercentage?.ServiceProviderPercentage;                     
                            decimal brokeragePercent;
                            // The rate comes from the order's own percentage first, then the
                            // service-type settle ratio, then the merchant's rake; the last two
                            // are rounded to 2 decimals.
                            if (!percentage.HasValue)
                            {
                                if (merchantService?.ServiceTypeSettleRatio != null)
                                {
                                    var result = merchantService.ServiceTypeSettleRatio.Value;
                                    brokeragePercent = Decimal.Round(result, 2);
                                }
                                else
                                {
                                    brokeragePercent = Decimal.Round(Convert.ToDecimal(merchant?.Rake), 2);
                                }
                            }
                            else
                            {
                                brokeragePercent = Convert.ToDecimal(percentage.Value);
                            }
                            // Income times the rate, rounded to 2 decimals: rate 0.8 and income
                            // 150 give 120.00.
                            OrderProviderIncome = (Decimal.Round(brokeragePercent * allIncome.ServiceProviderIncome, 2)).ToAppDisplay();
                        }
                        else
                        {
                            OrderProviderIncome = allIncome.ServiceProviderIncome.ToAppDisplay();
                        }
                    }


                }
            }

            //抢单奖励
            List<int> ids = new List<int>();
            // The grab-order reward and the on-site reward are both looked up in one query when
            // either id is present.
            if (serviceOrder.RewardId.HasValue)
            {
                ids.Add(serviceOrder.RewardId.Value);
            }
            if (serviceOrder.StartDoorRewardId.HasValue)
            {
                ids.Add(serviceOrder.StartDoorRewardId.Value);
            }
            //上门抢佣金
            if (ids.Count > 0)
            {
                var rewardList =
                    Ioc.Kernel.Get<IRewardConfigurationRepository>()
                        .Find(x => !x.IsDelete && ids.Contains(x.ID));
                // Each configuration is placed by its trigger; if two share a trigger, the later
                // one in the list wins.
                foreach (var item in rewardList)
                {
                    if (item.RewardTrigger == RewardTriggerEnum.AcceptOrder)
                    {
                        RewardInfo = new RewardInfo
                        {
                            Amount = item.Amount + "",
                            Id = item.ID.ToString()
                        };
                    }
                    else if (item.RewardTrigger == RewardTriggerEnum.StartDoorReward)
                    {
                        StartDoorRewardInfo = new RewardInfo
                        {
                            Amount = item.Amount + "",
                            Id = item.ID.ToString()
                        };
                    }
                }
            }

            // Notes is always a list, empty when the order has none, and holds the note texts
            // newest first.
            Notes = new List<string>();
            if (serviceOrder.Notes != null && serviceOrder.Notes.Count > 0)
            {
                var notes = serviceOrder.Notes.OrderByDescending(x => x.CreateTime).ToList();
                notes.ForEach(x =>
                {
                    Notes.Add(x.Content);
                });
            }

            OrderBtnInfo =
                new MerchantOrderBtnInfo(serviceOrder);



            // For WeChat merchant orders, any non-refunded WeChat payment marks the order as not
            // paid offline and sums those payments; with no such payment the amount is "0", and
            // with no payment list it stays null.
            IsMerchantWxOrder = "0";
            if (serviceOrder.WxOrderMerchantId!=0)
            {
                IsMerchantWxOrder = "1";
                if (serviceOrder.PaymentRecord?.Payments!=null)
                {
                    var wx = serviceOrder.PaymentRecord.Payments.Where(x =>x.Startus!=PaymentStatusEnum.Refunded && x.PaymentMode==PaymentModeEnum.Wxpay);
                    if (wx.Count() > 0)
                    {
                        IsPayOffline = "0";
                        WxPayAmount = wx.Sum(x => x.AmountPaid).ToAppDisplay(); 
                    }
                    else
                    {
                        WxPayAmount = "0";
                    }
                }
               
            }


            //意向金

            if (serviceOrder.DepositAmount != null && serviceOrder.DepositIsPayOff!=null)
            {
                // Deposit data is sent only when both the amount and the paid flag are present.
                DepositInfo = new DepositInfo()
                {
                    DepositAmount = serviceOrder.DepositAmount.Value.ToAppDisplay(),
                    DepositIsPayOff = serviceOrder.DepositIsPayOff.Value ? "1" : "0",
                };
            }

        }

        public DepositInfo DepositInfo { get; set; }

        /// <summary>
        /// "1" when the order belongs to a WeChat merchant, "0" otherwise.
        /// </summary>
        public string IsMerchantWxOrder { get; set; }

        /// <summary>
        /// Sum of non-refunded WeChat payments; null for orders that aren't WeChat merchant orders.
        /// </summary>
        public string WxPayAmount { get; set; }

        public MerchantOrderBtnInfo OrderBtnInfo { get; set; }

        /// <summary>
        /// Provider income for the order, set only when the order has a total price.
        /// </summary>
        public string OrderProviderIncome { get; set; }

        public RewardInfo RewardInfo { get; set; }//抢单奖励

        public RewardInfo StartDoorRewardInfo { get; set; }//上门签到抢佣金

        /// <summary>
        /// Either the sum of ratified refunds or, when the order has a total price, that sum valued
        /// at the merchant price; null or "" when there is none.
        /// </summary>
        public string RefundMoney { get; set; }

        /// <summary>
        /// Numeric value of the order type enum, as text.
        /// </summary>
        public string OrderType { get; set; }

        /// <summary>
        /// 起步价
        /// </summary>
        public string StartingPrice { get; set; }

        /// <summary>
        /// 是面议？ 1:是  0:否
        /// </summary>
        public string IsNegotiable { get; set; }

        /// <summary>
        /// 是否可改价
        /// </summary>
        public string CanChangePrice { get; set; }

        /// <summary>订单ID
        /// 订单ID </summary>
        public string OrderId { get; set; }

        /// <summary>订单编号
        /// 订单编号 </summary>
        public string OrderCode { get; set; }

        /// <summary>商家下单的订单号</summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string OrderNO { get; set; }

        /// <summary>下单时间
        /// 下单时间 </summary>
        public string CreateTime { get; set; }

        /// <summary>订单状态
        /// 订单状态 </summary>
        public string OrderStatus { get; set; }

        /// <summary>是否已线上支付过
        /// 是否已线上支付过 </summary>
        public string IsPayOff { get; set; }

        /// <summary>是否线下支付
        /// 是否线下支付 </summary>
        public string IsPayOffline { get; set; }

        /// <summary>服务单价
        /// 服务单价 </summary>
        public string Price { get; set; }

        /// <summary>服务次数
        /// 服务次数 </summary>
        public string Total { get; set; }

        /// <summary>订单总价格
        /// 订单总价格 </summary>
        public string TotalPrice { get; set; }

        /// <summary>单位名称
        /// 单位名称 </summary>
        public string UnitName { get; set; }

        /// <summary>订单完成时间
        /// 订单完成时间 </summary>
        public string CompleteTime { get; set; }

        /// <summary>服务内容
        /// 服务内容 </summary>
        public OrderService Service { get; set; }

        /// <summary>备注
        /// 备注 </summary>
        public List<string> Notes { get; set; }

        #region 订单的服务地址信息

        /// <summary>

        ///服务人员姓名

        /// </summary>
        public string Contact { get; set; }

        /// <summary>
        ///性别

        /// 性别 </summary>
        public string Gender { get; set; }

        /// <summary>手机号码
        /// 手机号码 </summary>
        public string PhoneNumber { get; set; }

        /// <summary>服务地址（门牌号）
        /// 服务地址（门牌号） </summary>
        public string ServiceAddress1 { get; set; }

        /// <summary>第一地址纬度
        /// 第一地址纬度 </summary>
        public string ServiceAddress1_Lat { get; set; }

        /// <summary>第一地址经度
        /// 第一地址经度 </summary>
        public string ServiceAddress1_Lng { get; set; }

        /// <summary>部门，楼层
        /// 部门，楼层 </summary>
        public string ServiceAddress2 { get; set; }

        #endregion

        /// <summary> 取消时间 </summary>
        public string CancelTime { get; set; }

        /// <summary>上门时间 </summary>
        public string ServiceStartAt { get; set; }

        /// <summary>服务人员信息
        /// 如果已分配，可以展示服务人员信息 </summary>
        public MerchantWorkerInfoDetail Worker { get; set; }

        /// <summary>支付时间 </summary>
        public string PayOffTime { get; set; }

        /// <summary> 议价倒计时（分钟）</summary>
        public string CountdownOfNegotiable { get; set; }

        /// <summary>折扣金</summary>
        public string DiscountAmount { get; set; }

        /// <summary>客户头像 </summary>
        public string ClientPicture { get; set; }

        /// <summary>接单时间 </summary>
        public string AcceptTime { get; set; }

        /// <summary>
        /// Each entry is a ratified refund with Status "1"; for orders with a total price, Money
        /// holds the amount valued at the merchant price.
        /// </summary>
        public List<RefundResponse> RefundInfo { get; set; }

        /// <summary>
        /// Null when the order has no activity.
        /// </summary>
        public ActivityResponse Activity { get; set; }

        /// <summary>
        /// 订单是否可以发起退款请求
        /// true:可以
        /// false:不可以
        /// </summary>
        public string CanRefund { get; set; }

    }
}
