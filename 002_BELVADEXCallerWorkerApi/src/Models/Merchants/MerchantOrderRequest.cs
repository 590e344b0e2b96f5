/*
 * Models for the older merchant order list. MerchantOrderRequest is one order row, which carries
 * its services and MerchantOrderNoteResponse notes. OrderDetail holds one add-on item and can fill
 * itself from a ServiceProperty. Pagination<T> wraps a page of any row type with the page number,
 * the count that matched, and the count across all statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;
using DomainModel.Aggregate.NewServiceAggregate;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 商户订单（旧版订单列表的一行）
    /// </summary>
    public class MerchantOrderRequest
    {
        public Guid ID { get; set; }

        /// <summary>状态码（取消的订单按取消方给出）</summary>
        public string Status { get; set; }

        public string OrderStatusDescription { get; set; }

        public DateTime CreateTime { get; set; }

        public decimal Amount { get; set; }

        /// <summary>商户在总部系统中的编号</summary>
        public long? M_ID { get; set; }

        public string OrderNumber { get; set; }

        public string ContactUser { get; set; }

        public List<OrderService> OrderServices { get; set; }

        public string Address { get; set; }

        /// <summary>指派的骑士</summary>
        public string Colleague { get; set; }

        public string LinkAddress { get; set; }

        public string BuildingName { get; set; }

        public int? BuildingID { get; set; }

        public string LinkPhone { get; set; }

        public string Remark { get; set; }

        public DateTime? ServiceTime { get; set; }

        /// <summary>
        /// This list is not created here; it is null until the builder of the row assigns it.
        /// </summary>
        public List<MerchantOrderNoteResponse> OrderNoteList { get; set; }
    }

    /// <summary>
    /// 订单备注
    /// </summary>
    public class MerchantOrderNoteResponse
    {
        public int Id { get; set; }

        public string Content { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>写备注的商户</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 订单的增项
    /// </summary>
    public class OrderDetail
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Price { get; set; }

        /// <summary>
        /// 由服务属性填写增项（没有服务属性时留空）
        /// </summary>
        public void ConverterOrderInfo(ServiceProperty property)
        {
            // A null property returns at once and leaves Id, Name and Price as they were.
            if (property == null)
            {
                return;
            }
            Id = property.Id.ToString();
            Name = property.Name;
            // The price comes from the first price entry only; if there is no price list or it is
            // empty, Price is null.
            Price = property.ServicePropertyPrices?.FirstOrDefault()?.DefaultPrice.ToString();
        }
    }

    /// <summary>
    /// 分页结果
    /// </summary>
    public class Pagination<T>
    {
        /// <summary>
        /// The list is stored as the reference passed in, so later changes to it show through List.
        /// </summary>
        public Pagination(List<T> list, int page, int count, int statusCount)
        {
            List = list;
            Page = page;
            Count = count;
            StatusCount = statusCount;
        }

        public List<T> List { get; }

        public int Page { get; }

        /// <summary>符合条件的总数</summary>
        public int Count { get; }

        /// <summary>全部状态的总数</summary>
        public int StatusCount { get; }
    }
}
