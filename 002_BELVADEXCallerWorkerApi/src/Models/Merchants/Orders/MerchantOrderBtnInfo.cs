/*
 * Works out which merchant order buttons to show, each as a "1" or "0" string flag. The
 * parameterless constructor hides all ten buttons, and the order constructor chains to it and then
 * turns buttons on from the order's status, total price, payments and refunds. Status ranges are
 * checked with < and > on the status enum, so they depend on the order of its members. All refund
 * buttons are decided in one block for paid orders with a nonzero WxOrderMerchantId.
 */
using System.Linq;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Orders
{
    /// <summary>
    /// 商户订单操作栏
    /// </summary>
    public class MerchantOrderBtnInfo
    {
        /// <summary>
        /// 是否显示添加价格按钮--是否显示商户添加价格按钮  
        /// 1 表示显示,0表示不显示
        /// </summary>
        public string IsDisplayAddPriceBtn { get; set; }

        /// <summary>
        /// 是否显示修改价格按钮-是否显示商户修改价格按钮  
        /// 1 表示显示,0表示不显示  
        /// </summary>
        public string IsDisplayEditPriceBtn { get; set; }

        /// <summary>
        /// 是否显示添加备注按钮--  
        /// 1 表示显示,0表示不显示   
        /// </summary>
        public string IsDisplayAddNoteBtn { get; set; }

        /// <summary>
        /// 是否显示指派师傅
        /// 1 表示显示,0表示不显示   
        /// </summary>        
        public string IsDisplayAssignWorkerBtn { get; set; }

        /// <summary>
        /// 是否显示重新指派
        /// 1 表示显示,0表示不显示  
        /// </summary>
        public string IsDisplayReAssignWorkerBtn { get; set; }

        /// <summary>
        /// 是否显示接单按钮
        /// 1 表示显示,0表示不显示
        /// </summary>
        public string IsDisplayAcceptOrderBtn { get; set; }

        /// <summary>
        /// 是否显示订单删除
        /// 1 表示显示,0表示不显示
        /// </summary>
        public string IsDisplayDeleteOrderBtn { get; set; }

        /// <summary>
        /// 是否显示拒绝退款
        /// 1 表示显示,0表示不显示
        /// </summary>
        public string IsDisplayRejectRefundBtn { get; set; }

        /// <summary>
        /// 是否显示同意退款
        /// 1 表示显示,0表示不显示
        /// </summary>
        public string IsDisplayAgreeRefundBtn { get; set; }

        /// <summary>
        /// 是否显示微信退款
        /// 1 表示显示,0表示不显示
        /// </summary>
        public string IsDisplayMerchantWxRefundBtn { get; set; }

        /// <summary>
        /// Every flag starts at "0", so the order constructor only needs to switch buttons on.
        /// </summary>
        public MerchantOrderBtnInfo()
        {
            IsDisplayAddPriceBtn = "0";
            IsDisplayEditPriceBtn = "0";
            IsDisplayAddNoteBtn = "0";
            IsDisplayAssignWorkerBtn = "0";
            IsDisplayReAssignWorkerBtn = "0";
            IsDisplayAcceptOrderBtn = "0";
            IsDisplayDeleteOrderBtn = "0";
            IsDisplayRejectRefundBtn = "0";
            IsDisplayAgreeRefundBtn = "0";
            IsDisplayMerchantWxRefundBtn = "0";
        }

        /// <summary>
        /// 初始化订单操作按钮
        /// </summary>
        /// <param name="order"></param>
        public MerchantOrderBtnInfo(DomainModel.Aggregate.OrderAggregate.ServiceOrder order)
            : this()
        {
            //商户接单
            if (order.Status == DomainModel.Enum.OrderStatusEnum.MerchantSendOrder)
            {
                // Accepting is offered only in the exact MerchantSendOrder status.
                IsDisplayAcceptOrderBtn = "1";
            }
            //商户添加备注
            if (order.Status > DomainModel.Enum.OrderStatusEnum.MerchantSendOrder && order.Status < DomainModel.Enum.OrderStatusEnum.OrderOver)
            {
                // Notes are allowed strictly between MerchantSendOrder and OrderOver; both end
                // statuses are excluded.
                IsDisplayAddNoteBtn = "1";
            }
            //添加价格
            if (order.Status == DomainModel.Enum.OrderStatusEnum.ServicePersonnelHaveVisitedTheDoor && !order.TotalPrice.HasValue)
            {
                // Add price shows only after the door visit while no total price exists. In that
                // case the else branch is skipped, so add price and edit price never show
                // together.
                IsDisplayAddPriceBtn = "1";
            }
            //修改报价 
            else if (order.CanWorkerChangePrice().IsSuccess)
            {
                // Edit price follows the order's own CanWorkerChangePrice result.
                IsDisplayEditPriceBtn = "1";
            }
            //已添加价格可以指派
            if (order.Status == DomainModel.Enum.OrderStatusEnum.ServicePersonnelHaveVisitedTheDoor && order.TotalPrice.HasValue)
            {
                // This is the same visited status but with a price set, so assign and add price
                // are never shown together.
                IsDisplayAssignWorkerBtn = "1";
            }
            //可以重新指派
            else if (order.Status > DomainModel.Enum.OrderStatusEnum.ServicePersonnelHaveVisitedTheDoor && order.Status < DomainModel.Enum.OrderStatusEnum.UserHasCancelledTheOrder)
            {
                // Reassign covers statuses after the visit and before UserHasCancelledTheOrder.
                IsDisplayReAssignWorkerBtn = "1";
            }
            //商户删除订单
            if (order.Status == DomainModel.Enum.OrderStatusEnum.PlatformHasClosedTheOrder || order.Status == DomainModel.Enum.OrderStatusEnum.OrderOver)
            {
                // Delete is offered only for closed or finished orders.
                IsDisplayDeleteOrderBtn = "1";
            }
            //商户发起退款(没有完成服务的订单中有未处理退款申请时,商户 不能发起退款了)
            if (
               (order.WxOrderMerchantId != 0) && (order.IsPayOff || (order.DepositIsPayOff.HasValue && order.DepositIsPayOff.Value))
              )
            {
                // Counts undeleted refund requests that are still untreated; a null Refunds
                // collection gives a null list.
                var refunds = order.Refunds?.Where(x => !x.IsDelete && x.ApplicationFormsStatus == DomainModel.Enum.ApplicationFormsStatusEnum.Untreated)?.ToList();
                if ((refunds != null) && refunds.Count > 0)
                {
                    //商户拒绝退款
                    IsDisplayRejectRefundBtn = "1";
                    //商户同意退款
                    IsDisplayAgreeRefundBtn = "1";
                    // While a request is pending the merchant can accept or reject it but cannot
                    // start a WeChat refund.
                    IsDisplayMerchantWxRefundBtn = "0";
                }
                else
                {
                    IsDisplayRejectRefundBtn = "0";
                    IsDisplayAgreeRefundBtn = "0";

                    //需要订单已用微信支付成功
                    var pays = order.PaymentRecord?.Payments?.Where(x => x.Startus == DomainModel.Enum.PaymentStatusEnum.PaySuccess && x.PaymentMode == DomainModel.Enum.PaymentModeEnum.wxPay)?.ToList();
                    // Requires at least one successful WeChat payment and a status before
                    // OrderOver.
                    if ((pays != null) && pays.Count > 0 && (order.Status < DomainModel.Enum.OrderStatusEnum.OrderOver))
                    {
                        // This time every undeleted refund is counted, whatever its status.
                        refunds = order.Refunds?.Where(x => !x.IsDelete)?.ToList();
                        // Any existing refund hides the WeChat refund button. Payments that total
                        // 0 also keep it hidden.
                        if ((refunds == null) || refunds.Count <= 0)
                        {
                            //为什么需要判断支付金额大于0？防止撤销操作再次进行退款支付造成重复退款
                            if (pays.Sum(x => x.AmountPaid) > 0)
                            {
                                //商户发起微信退款
                                IsDisplayMerchantWxRefundBtn = "1";
                            }
                        }
                    }
                }
            }
        }
    }
}
