/*
 * Adds the merchant-side steps to ServiceOrderProcessor: accepting an order sent to the merchant,
 * moving an assigned order to another of its workers, adding notes, and hiding ended orders. Each
 * step checks ownership, then status, then changes the order and finishes through the shared Done
 * helper, which writes an operating record and saves. IsMerchantOrder is the ownership rule for
 * accept and delete: the order's provider must be this merchant.
 */
using System;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;

namespace DomainModel.Service
{
    /// <summary>
    /// 商户订单：商户接单、重新指派骑士、备注、删除
    /// </summary>
    public partial class ServiceOrderProcessor
    {
        /// <summary>
        /// 商户接下派给本商户的订单
        /// </summary>
        public ActionResult AcceptEx(ServiceOrder order, Merchant merchant)
        {
            if (!IsMerchantOrder(order, merchant))
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是本商户的订单");
            }
            if (order.Status != OrderStatusEnum.MerchantSendOrder)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能接单");
            }
            merchant.OrderCount++;
            merchantRepository.Save(merchant);
            // Accepting moves the order straight from MerchantSendOrder to
            // ServicePersonnelHaveVisitedTheDoor.
            order.Status = OrderStatusEnum.ServicePersonnelHaveVisitedTheDoor;
            order.AcceptTime = DateTime.Now;
            return Done(order, merchant.User, merchant.Name, "商户接单", OrderOperatingEnum.Accept);
        }

        /// <summary>
        /// 商户把已指派的订单改派给本商户的另一位骑士（完工前）
        /// </summary>
        public ActionResult MerchantReAssignWorker(ServiceOrder order, Aggregate.Worker worker, User user)
        {
            // Ownership is derived here. The merchant is looked up from the order's provider id,
            // and the worker must belong to that merchant.
            var merchant = merchantRepository.First(x => x.UserId == order.ServiceProviderId);
            if (order.ServiceProviderType != UserTypeEnum.Merchant || merchant == null || worker.MerchantId != merchant.Id)
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是本商户的订单");
            }
            // Relies on the enum's numeric order. Only orders already assigned to a worker, with a
            // status from ServicerAccepted through InService, can be reassigned.
            if (!order.AssignedToWorker.HasValue || order.Status < OrderStatusEnum.ServicerAccepted || order.Status > OrderStatusEnum.InService)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能重新指派");
            }
            // Reassigning to the worker who already holds the order is refused, so that worker's
            // count is not raised again.
            if (order.AssignedToWorker == worker.UserId)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单已经指派给该骑士");
            }
            order.AssignedToWorker = worker.UserId;
            // Status goes back to ServicerAccepted even from Arrived or InService, so the new
            // worker restarts the flow from arrival.
            order.Status = OrderStatusEnum.ServicerAccepted;
            order.AcceptTime = DateTime.Now;
            worker.OrderCount++;
            workerRepository.Save(worker);
            // The record names the new worker but is attributed to user, the caller making the
            // change.
            return Done(order, user, worker.Name, $"订单改派给骑士{worker.Name}", OrderOperatingEnum.MerchantAssignWorker);
        }

        /// <summary>
        /// 给订单添加备注
        /// </summary>
        public ActionResult MakeNotes(ServiceOrder order, Note note)
        {
            // Only the note's content is copied into a new OrderNote; no ownership or status check
            // is made.
            order.Notes.Add(new OrderNote { ServiceOrderId = order.Id, CreateTime = DateTime.Now, Content = note.Content });
            orderRepository.Save(order);
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 商户从自己的列表中删除已超时或已结束的订单
        /// </summary>
        public ActionResult MerchantDelete(ServiceOrder order, Merchant merchant)
        {
            if (!IsMerchantOrder(order, merchant))
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是本商户的订单");
            }
            // Only PlatformHasClosedTheOrder or OrderOver qualify. The order is kept and only
            // flagged as deleted for the merchant.
            if (order.Status != OrderStatusEnum.PlatformHasClosedTheOrder && order.Status != OrderStatusEnum.OrderOver)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "只能删除已超时或已结束的订单");
            }
            order.MerchantDeleted = true;
            return Done(order, merchant.User, merchant.Name, "商户删除订单", OrderOperatingEnum.Delete);
        }

        private static bool IsMerchantOrder(ServiceOrder order, Merchant merchant)
        {
            return order.ServiceProviderType == UserTypeEnum.Merchant && order.ServiceProviderId == merchant.UserId;
        }
    }
}
