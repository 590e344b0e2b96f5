/*
 * Decides which order action buttons the worker sees, as "1" or "0" strings, from the order's
 * status, its total price and the worker price-change check.
 */
using System.Web;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;

namespace BELVADEX.Caller.WorkerApi.Models.Order 
{
    public class WorkerOrderBtnInfo
    {
        /// <summary>
        /// 是否显示开门按钮
        /// </summary>
        public string IsDisplayStartTheDoorBtn { get; set; }

        /// <summary>
        /// 是否显示开始服务按钮
        /// </summary>
        public string IsDisplayStartServiceBtn { get; set; }

        /// <summary>
        /// 是否显示完成服务按钮
        /// </summary>
        public string IsDisplayFinishServiceBtn { get; set; }

        /// <summary>
        /// 是否显示加价按钮
        /// </summary>
        public string IsDisplayAddPriceBtn { get; set; }

        /// <summary>
        /// 是否显示改价按钮
        /// </summary>
        public string IsDisplayEditPriceBtn { get; set; }

        /// <summary>
        /// 是否显示删除订单按钮
        /// </summary>
        public string IsDisplayDeleteOrderBtn { get; set; }

        /// <summary>
        /// 是否显示接受订单按钮
        /// </summary>
        public string IsDisplayAcceptOrderBtn { get; set; }

        /// <summary>
        /// Hides every button. The mapping constructor chains here first and only ever switches
        /// flags on.
        /// </summary>
        public WorkerOrderBtnInfo()
        {
            IsDisplayStartTheDoorBtn = "0";
            IsDisplayStartServiceBtn = "0";
            IsDisplayFinishServiceBtn = "0";
            IsDisplayEditPriceBtn = "0";
            IsDisplayAcceptOrderBtn = "0";
            IsDisplayDeleteOrderBtn = "0";
            IsDisplayAddPriceBtn = "0";
        }

        public WorkerOrderBtnInfo(ServiceOrder order)
            : this()
        {
            if (order.Status == OrderStatusEnum.ServicerReleased)
            {
                IsDisplayAcceptOrderBtn = "1";
            }
            // An accepted order with a total price set shows the StartTheDoor button.
            if (order.Status == OrderStatusEnum.ServicerAccepted && order.TotalPrice != null)
            {
                IsDisplayStartTheDoorBtn = "1";
            }

            // Add price and edit price never both show. An accepted order with no total price gets
            // add price and skips the CanWorkerChangePrice check. Every other order, released ones
            // included, gets edit price when that check succeeds. Example: an accepted order with
            // a price set shows StartTheDoor, plus edit price if allowed.
            if (order.Status == OrderStatusEnum.ServicerAccepted && order.TotalPrice == null)
            {
                IsDisplayAddPriceBtn = "1";
            }
            else if (order.CanWorkerChangePrice().IsSuccess) 
            {
                IsDisplayEditPriceBtn = "1";
            }
            if (order.Status == OrderStatusEnum.Arrived)
            {
                IsDisplayStartServiceBtn = "1";
            }
            if (order.Status == OrderStatusEnum.InService)
            {
                IsDisplayFinishServiceBtn = "1";
            }
            // Only canceled and timed-out orders offer delete.
            if (order.Status == OrderStatusEnum.Canceled || order.Status == OrderStatusEnum.TimeOut)
            {
                IsDisplayDeleteOrderBtn = "1";
            }
        }

    }
}
