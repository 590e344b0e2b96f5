/*
 * Describes a coupon used on an order as a name plus a list of content entries, each with a
 * discount amount.
 */
using System.Collections.Generic;
using DomainModel.ValueObjects;

namespace DomainModel.Aggregate.CouponAggregate
{
    /// <summary>
    /// 订单使用的优惠券
    /// </summary>
    public class Coupon
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public List<CouponContent> CouponContents { get; set; } = new List<CouponContent>();
    }

    /// <summary>
    /// 优惠券内容
    /// </summary>
    public class CouponContent
    {
        /// <summary>
        /// Uses the Money value object rather than a bare decimal.
        /// </summary>
        public Money DiscountAmount { get; set; }
    }
}
