/*
 * Models a service order as an aggregate that holds its customer, provider, pricing, payment and
 * refund data, along with the rule checks and state changes that services call before and after
 * acting on it. Payment goes through a single PaymentRecord: CreatePaymentRecord attaches a new
 * one, ResetPaymentRecord detaches a failed one so the next call starts fresh, and ProcessIsPayOff
 * sets the paid flags. CanWorkerChangePrice and CanRefund both treat an order as paid when
 * IsPayOff is set or the attached record reports success. The remaining classes are small records
 * for pictures, notes, the provider's share, refund forms, complaints and orders from outside
 * platforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.CouponAggregate;
using DomainModel.Aggregate.EvaluationAggregate;
using DomainModel.Aggregate.OperatingRecordAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Common;
using DomainModel.Enum;

namespace DomainModel.Aggregate.OrderAggregate
{
    /// <summary>
    /// 服务订单
    /// </summary>
    public partial class ServiceOrder
    {
        public Guid Id { get; set; }

        /// <summary>订单号（淘生活订单为平台的数字订单号）</summary>
        public string OrderCode { get; set; }

        public DateTime CreateTime { get; set; }

        public OrderStatusEnum Status { get; set; }

        public OrderFromEnum Source { get; set; }

        public OrderTypeEnum OrderType { get; set; }

        /// <summary>是否已支付</summary>
        public bool IsPayOff { get; set; }

        /// <summary>是否线下支付</summary>
        public bool IsPayOffline { get; set; }

        public int? ServiceTypeId { get; set; }

        public ServiceType ServiceType { get; set; }

        public int? ClientId { get; set; }

        public Client Client { get; set; }

        /// <summary>服务者类型：个人师傅 Worker，商户（服务商）Merchant</summary>
        public UserTypeEnum? ServiceProviderType { get; set; }

        /// <summary>服务者（师傅或商户）的 UserId</summary>
        public int? ServiceProviderId { get; set; }

        /// <summary>商户订单指派的骑士（师傅 UserId）</summary>
        public int? AssignedToWorker { get; set; }

        /// <summary>微信商户订单的商户 Id，0 为平台订单</summary>
        public int WxOrderMerchantId { get; set; }

        public bool WorkerDeleted { get; set; }

        public bool MerchantWorkerDeleted { get; set; }

        public bool MerchantDeleted { get; set; }

        /// <summary>数量</summary>
        public int? Total { get; set; }

        public decimal? TotalPrice { get; set; }

        /// <summary>服务中或完工后师傅改出的最终价格</summary>
        public decimal? FinalPrice { get; set; }

        /// <summary>订金</summary>
        public decimal? DepositAmount { get; set; }

        public bool? DepositIsPayOff { get; set; }

        public DateTime? ServiceStartAt { get; set; }

        public DateTime? AcceptTime { get; set; }

        public DateTime? DepartureTime { get; set; }

        public DateTime? ArrivalTime { get; set; }

        public DateTime? ServiceBeginTime { get; set; }

        public DateTime? FinishTime { get; set; }

        public DateTime? CancelTime { get; set; }

        public string Contact { get; set; }

        public GenderEnum Gender { get; set; }

        public string PhoneNumber { get; set; }

        public string ServiceAddress1_OneTime { get; set; }

        public string ServiceAddress2_OneTime { get; set; }

        public string ServiceAddressLat_OneTime { get; set; }

        public string ServiceAddressLng_OneTime { get; set; }

        /// <summary>服务内容（客户描述）</summary>
        public string ServiceContent { get; set; }

        /// <summary>开门奖励（师傅抢单时选的奖励）</summary>
        public int? RewardId { get; set; }

        public int? StartDoorRewardId { get; set; }

        /// <summary>订单的退款状态</summary>
        public ApplicationFormsStatusEnum? RefundStatus { get; set; }

        public OrderPercentage OrderPercentage { get; set; }

        public int? ActivityId { get; set; }

        public Activity Activity { get; set; }

        public int? CouponId { get; set; }

        public Coupon Coupon { get; set; }

        public int? EvaluationId { get; set; }

        public Evaluation Evaluation { get; set; }

        public int? AgentId { get; set; }

        public Agent Agent { get; set; }

        public int? PaymentRecordId { get; set; }

        public PaymentRecord PaymentRecord { get; set; }

        public List<ServiceOrderPicture> Pictures { get; set; } = new List<ServiceOrderPicture>();

        public List<OrderNote> Notes { get; set; } = new List<OrderNote>();

        /// <summary>
        /// Starts empty on a new instance, so CanRefund can run its Any query before any forms are
        /// loaded.
        /// </summary>
        public List<OrderRefundApplilcationForms> Refunds { get; set; } = new List<OrderRefundApplilcationForms>();

        /// <summary>
        /// AddOperatingRecord appends here; the list starts empty on a new instance.
        /// </summary>
        public List<OperatingRecord> OperatingRecords { get; set; } = new List<OperatingRecord>();

        /// <summary>
        /// 师傅能否改价：已接单到服务中、尚未支付、没有进行中的退款
        /// </summary>
        public ActionResult CanWorkerChangePrice()
        {
            // Either signal counts as paid: the IsPayOff flag, or an attached record that
            // succeeded even if the flag is not yet set. A null PaymentRecord compares as not
            // true.
            if (IsPayOff || PaymentRecord?.IsSuccess == true)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单已支付，不能改价");
            }
            // Only ServicerAccepted, Arrived and InService allow a price change; any other status
            // is refused, including finished or canceled orders.
            if (Status != OrderStatusEnum.ServicerAccepted && Status != OrderStatusEnum.Arrived && Status != OrderStatusEnum.InService)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能改价");
            }
            // Checks the order-level RefundStatus, not the Refunds list that CanRefund inspects.
            if (RefundStatus == ApplicationFormsStatusEnum.BeingProcessed)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单有退款，不能改价");
            }
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 能否申请退款：已支付、未取消、没有进行中的退款（师傅只能退自己的订单）
        /// </summary>
        public ActionResult CanRefund(UserTypeEnum userType)
        {
            // Same paid test as CanWorkerChangePrice, inverted: it refuses only when neither
            // IsPayOff nor a successful record is present.
            if (!IsPayOff && PaymentRecord?.IsSuccess != true)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单未支付，不能退款");
            }
            if (Status == OrderStatusEnum.Canceled || Status == OrderStatusEnum.TimeOut)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单已取消，不能退款");
            }
            // Deleted forms are ignored. A live form still UnderReview blocks a second request,
            // while forms in any other state do not.
            if (Refunds.Any(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.UnderReview))
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单已有退款在处理中");
            }
            // For a Worker caller this passes when the order's provider type is Worker or when any
            // worker is assigned. It compares type and presence only, not the caller's id, and
            // other user types skip this check.
            if (userType == UserTypeEnum.Worker && ServiceProviderType != UserTypeEnum.Worker && AssignedToWorker == null)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.NO_ORDER_ACCESS, "不是您的订单，不能退款");
            }
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 实付金额（已支付的各笔之和）
        /// </summary>
        public decimal PaidAmount()
        {
            // Sums AmountPaid over payments whose Startus is Payed. For example, payments of 30
            // Payed, 20 Payed and 10 still in Payment give 50. With no attached record the result
            // is 0.
            return PaymentRecord?.Payments.Where(x => x.Startus == PaymentStatusEnum.Payed).Sum(x => x.AmountPaid) ?? 0;
        }

        /// <summary>
        /// 生成支付记录
        /// </summary>
        public PaymentRecord CreatePaymentRecord(List<Payment> payments)
        {
            // The total comes from TotalPrice, not FinalPrice, and is 0 when TotalPrice is null.
            // The record starts in the Payment (pending) state.
            var record = new PaymentRecord
            {
                CreateTime = DateTime.Now,
                Status = PaymentStatusEnum.Payment,
                TotalAmount = TotalPrice ?? 0,
                Payments = payments
            };
            // Replaces any previous record reference without changing that record's state;
            // PaymentRecordId is left as it was.
            PaymentRecord = record;
            return record;
        }

        /// <summary>
        /// 支付失败：未付的支付与支付记录作废，订单脱离该记录，下次重新生成支付记录（新的交易号）
        /// </summary>
        public void ResetPaymentRecord()
        {
            // Returns with nothing to undo when no record is attached. A successful record is
            // kept, so a paid order is never detached here.
            if (PaymentRecord == null || PaymentRecord.IsSuccess)
            {
                return;
            }
            // Only pending payments become Ignore; any already marked Payed keep their status.
            foreach (var payment in PaymentRecord.Payments.Where(x => x.Startus == PaymentStatusEnum.Payment))
            {
                payment.Startus = PaymentStatusEnum.Ignore;
            }
            PaymentRecord.Status = PaymentStatusEnum.Ignore;
            // Clearing both the reference and the id leaves the order with no record, so the next
            // CreatePaymentRecord builds a new one.
            PaymentRecord = null;
            PaymentRecordId = null;
        }

        /// <summary>
        /// 标记已支付：0 线下支付，1 线上支付
        /// </summary>
        public void ProcessIsPayOff(int payType)
        {
            IsPayOff = true;
            // Only 0 means offline; 1 and every other value is treated as online.
            IsPayOffline = payType == 0;
        }

        /// <summary>
        /// 生成退款申请（提交时校验）
        /// </summary>
        public OrderRefundApplilcationForms CreateOrderRefundApplicationForms(User user, RefundReasonEnum reason, decimal refundAmount, string remark)
        {
            // The applicant counts as the provider when their UserId equals either the provider id
            // or the assigned worker. A null id on the order never matches, and a null user is
            // never the provider.
            bool isProvider = user != null && (user.UserId == ServiceProviderId || user.UserId == AssignedToWorker);
            // The form is returned but not added to Refunds, and a null user gives ApplicantId 0.
            // A provider's own request is stored as already confirmed, with the confirmation time
            // set to now.
            return new OrderRefundApplilcationForms
            {
                Order = this,
                OrderId = Id,
                ApplicantId = user?.UserId ?? 0,
                Reason = reason,
                RefundAmount = refundAmount,
                Remark = remark,
                ApplicationFormsCreateDate = DateTime.Now,
                ApplicationFormsStatus = ApplicationFormsStatusEnum.UnderReview,
                ServiceProviderConfirm = isProvider,
                ServiceProviderConfirmTime = isProvider ? DateTime.Now : (DateTime?)null
            };
        }

        /// <summary>
        /// 记一条操作记录
        /// </summary>
        public void AddOperatingRecord(User user, string name, string content, OrderOperatingEnum type)
        {
            // Only appends to the in-memory list; the OperatingRecord constructor builds the entry
            // from the given values.
            OperatingRecords.Add(new OperatingRecord(user, name, content, type));
        }
    }

    /// <summary>
    /// 订单图片（客户下单时上传）
    /// </summary>
    public class ServiceOrderPicture
    {
        public int Id { get; set; }

        public Guid ServiceOrderId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// 订单备注
    /// </summary>
    public class OrderNote
    {
        public int Id { get; set; }

        public Guid ServiceOrderId { get; set; }

        public DateTime CreateTime { get; set; }

        public string Content { get; set; }
    }

    /// <summary>
    /// 订单的服务者分成比例
    /// </summary>
    public class OrderPercentage
    {
        public double? ServiceProviderPercentage { get; set; }
    }

    /// <summary>
    /// 订单退款申请
    /// </summary>
    public partial class OrderRefundApplilcationForms
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int ApplicationFormsId { get; set; }

        public Guid? OrderId { get; set; }

        public ServiceOrder Order { get; set; }

        /// <summary>申请人 UserId</summary>
        public int ApplicantId { get; set; }

        public ApplicationFormsStatusEnum ApplicationFormsStatus { get; set; }

        public DateTime ApplicationFormsCreateDate { get; set; }

        public RefundReasonEnum Reason { get; set; }

        public string Remark { get; set; }

        public decimal RefundAmount { get; set; }

        /// <summary>退款使服务者少得的收入折算</summary>
        public decimal LostIncome { get; set; }

        /// <summary>服务者是否已确认</summary>
        public bool ServiceProviderConfirm { get; set; }

        public DateTime? ServiceProviderConfirmTime { get; set; }

        public DateTime? RefundedTime { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 订单投诉
    /// </summary>
    public class ComplaintRecord
    {
        public int Id { get; set; }

        public Guid OrderId { get; set; }

        public ApplicationFormsStatusEnum? ApplicationFormsStatus { get; set; }

        /// <summary>投诉内容（逗号分隔）</summary>
        public string ComplainContents { get; set; }

        public decimal? PunishAmount { get; set; }

        public string SupplementarReason { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 淘生活平台订单
    /// </summary>
    public class TaolifeOrder
    {
        public int Id { get; set; }

        public long taobao_order_id { get; set; }

        /// <summary>平台订单的处理进度（3 接单、4 派人、5 完工）</summary>
        public int order_action_type { get; set; }
    }

    /// <summary>美团订单</summary>
    public class MeiTuanOrder
    {
        /// <summary>
        /// Each platform order class carries only its source constant, a fixed OrderFromEnum value.
        /// </summary>
        public const OrderFromEnum SERVICE_SOURCE = OrderFromEnum.MeiTuan;
    }

    /// <summary>美团（新版）订单</summary>
    public class MeiTuanV2Order
    {
        public const OrderFromEnum SERVICE_SOURCE = OrderFromEnum.MeiTuanV2;
    }

    /// <summary>美团维修订单</summary>
    public class MeiTuanMaintenanceOrder
    {
        public const OrderFromEnum SERVICE_SOURCE = OrderFromEnum.MeiTuanMaintenance;
    }
}
