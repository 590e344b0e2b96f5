/*
 * Adds merchant ordering to ServiceOrder: the merchant and city ids, the master order code and the
 * ordered service lines. AssignWorkerForOrder checks the worker and the order state, then sets the
 * worker, status and accept time and logs an operating record. CanMerchantChangePrice rejects
 * fixed prices, allows a change at the visited-door stage before payment, and otherwise defers to
 * CanWorkerChangePrice. Both return an ActionResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Common;
using DomainModel.Enum;

namespace DomainModel.Aggregate.OrderAggregate
{
    public partial class ServiceOrder
    {
        /// <summary>商家下单时的商户 Id</summary>
        public string MerchantId { get; set; }

        /// <summary>商家下单时的城市</summary>
        public string CityId { get; set; }

        /// <summary>主订单号（拆分出的订单）</summary>
        public string MasterOrderCode { get; set; }

        /// <summary>商家下单的服务项目</summary>
        public List<ServiceOrderDetail> ServiceOrderDetails { get; set; } = new List<ServiceOrderDetail>();

        /// <summary>
        /// 商户把派给本商户、还没有指派的订单指派给本商户的骑士
        /// </summary>
        public ActionResult AssignWorkerForOrder(Worker worker, int merchantId, bool promotion)
        {
            // A null worker, a deleted worker or another merchant's worker gets NoWorker.
            if (worker == null || worker.IsDelete || worker.MerchantId != merchantId)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.NoWorker, "师傅不存在");
            }
            // Only a merchant-provided order whose status is at or before Confirmed in enum order,
            // and that has no worker yet, can be assigned, so a second assignment fails here.
            if (ServiceProviderType != UserTypeEnum.Merchant || Status > OrderStatusEnum.Confirmed || AssignedToWorker.HasValue)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能派单");
            }
            AssignedToWorker = worker.UserId;
            Status = OrderStatusEnum.ServicerAccepted;
            AcceptTime = DateTime.Now;
            // This also changes the worker object that was passed in, not just the order.
            worker.OrderCount++;
            AddOperatingRecord(worker.User, worker.Name, $"订单派给骑士{worker.Name}", OrderOperatingEnum.MerchantAssignWorker);
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 商户能否改价：固定价格的服务不能改；商户接单后（派单前）可以定价，之后同师傅改价
        /// </summary>
        public ActionResult CanMerchantChangePrice(ServicePriceTypeEnum? priceType)
        {
            if (priceType == ServicePriceTypeEnum.FixedPrice)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "固定价格的服务不能改价");
            }
            // This case succeeds without consulting CanWorkerChangePrice.
            if (Status == OrderStatusEnum.ServicePersonnelHaveVisitedTheDoor && !IsPayOff)
            {
                return ActionResult.Succeed(new ActionResult());
            }
            return CanWorkerChangePrice();
        }
    }

    /// <summary>
    /// 新的订单备注（写备注的人与内容）
    /// </summary>
    public class Note
    {
        /// <summary>
        /// Both values are set only here and cannot change afterwards.
        /// </summary>
        public Note(string content, User author)
        {
            Content = content;
            Author = author;
        }

        public string Content { get; }

        public User Author { get; }
    }

    /// <summary>
    /// 商家下单的服务项目
    /// </summary>
    public class ServiceOrderDetail
    {
        public int Id { get; set; }

        public Guid ServiceOrderId { get; set; }

        /// <summary>商户服务（MerchantService）的 Id</summary>
        public string MerchantWorkerServiceItemId { get; set; }

        public DateTime FoundTime { get; set; }
    }
}
