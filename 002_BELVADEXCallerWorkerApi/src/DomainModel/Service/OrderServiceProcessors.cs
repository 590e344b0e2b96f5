/*
 * Handles order activities and balance recharges. Activity selection and reset are independent
 * steps: the first lists the activities valid now for a service type, the second replaces the
 * order's activity links with a given list. A recharge is first added unpaid and can be looked up
 * by code. After payment it is saved and its money is credited through AccountBook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainModel.Aggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 客户优惠活动：按服务类型和有效期挑选，重置订单享受的活动
    /// </summary>
    public class ActivityNgProcessor : IActivityNgProcessor
    {
        private readonly IActivityNgRepository activityRepository;
        private readonly IOrderActivityNgRepository orderActivityRepository;

        public ActivityNgProcessor(IActivityNgRepository activityRepository, IOrderActivityNgRepository orderActivityRepository)
        {
            this.activityRepository = activityRepository;
            this.orderActivityRepository = orderActivityRepository;
        }

        public List<ActivityNg> GetAvailableActivityNgForClients(Client client, int serviceTypeId, ServiceOrder order)
        {
            var now = DateTime.Now;
            // Activities must be undeleted and current, with both ends of the period inclusive. A
            // null ServiceTypeId means the activity applies to any type, so such an activity still
            // shows for type 5.
            return activityRepository.Find(x => !x.IsDelete && x.StartTime <= now && x.EndTime >= now && (x.ServiceTypeId == null || x.ServiceTypeId == serviceTypeId)).ToList();
        }

        public void ResetActivityNg(ServiceOrder order, List<ActivityNg> items)
        {
            // All existing links of the order are deleted before the new ones are added. An empty
            // list just clears them, and a list holding the same activity twice gets two links.
            foreach (var old in orderActivityRepository.Find(x => x.Order.Id == order.Id))
            {
                orderActivityRepository.Delete(old);
            }
            foreach (var item in items)
            {
                orderActivityRepository.Add(new OrderActivityNg { Order = order, OrderId = order.Id, ActivityNg = item, ActivityNgId = item.Id });
            }
        }
    }

    /// <summary>
    /// 余额充值：生成充值单，支付回调后记入余额
    /// </summary>
    public class RechargeDirectProcessor
    {
        private readonly IRechargeRepository rechargeRepository;
        private readonly AccountBook accountBook;

        public RechargeDirectProcessor(IRechargeRepository rechargeRepository, AccountBook accountBook)
        {
            this.rechargeRepository = rechargeRepository;
            this.accountBook = accountBook;
        }

        /// <summary>生成未支付的充值单</summary>
        public ActionResult RechargeWithoutPay(Recharge recharge)
        {
            rechargeRepository.Add(recharge);
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>充值单是否存在（支付回调只认自己生成的充值单）</summary>
        public ActionResult CheckRechargePayStatus(string rechargeCode)
        {
            // Only the existence of the code is checked, not whether the recharge was paid.
            return rechargeRepository.First(x => x.RechargeCode == rechargeCode) == null
                ? ServiceOrderProcessor.Fail(ErrorCode.NotFind, "充值单不存在")
                : ActionResult.Succeed(new ActionResult());
        }

        /// <summary>支付成功：保存充值单，金额记入余额</summary>
        public ActionResult RechargeEx(Recharge recharge, AccountDetail accountDetail)
        {
            rechargeRepository.Save(recharge);
            // The booking is always a credit, because isMinus is passed as false. Book reuses the
            // given detail, overwriting its account id, type and money.
            accountBook.Book(recharge.UserId, SettlementTypeEnum.Recharge, accountDetail.Money, false, accountDetail.Code, accountDetail.Remark, accountDetail);
            return ActionResult.Succeed(new ActionResult());
        }
    }
}
