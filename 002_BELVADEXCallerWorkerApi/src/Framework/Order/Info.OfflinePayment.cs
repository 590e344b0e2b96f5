/*
 * Records an offline payment for an order on a worker's request, then finishes and settles the
 * order inside one transaction. After the token check, it deletes the order's OrderActivityNg
 * rows. It then either creates a PaymentRecord holding one paid offline Payment, or, when a record
 * exists, marks its payments Refunding and adds a paid offline Payment. The order then goes
 * through ProcessIsPayOff, FinishEx and SettleOrder. The transaction commits only when finishing
 * and settlement both succeed, and is rolled back otherwise. Exceptions are logged by message and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using WebApiCommon;
using Newtonsoft.Json;
using Ninject;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using DomainModel.Aggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.DI;
using DomainModel.ValueObjects;
using DomainModel.Service.PaymentService;
using BELVADEX.Caller.WorkerApi.Common;
using DomainModel.Aggregate.CouponAggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Contract;
using DomainModel.Aggregate.AuditAggregate;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        /// <summary>
        /// An invalid token sets ErrorToken and ends the call before any database work.
        /// </summary>
        public void ConfirmPayoffline(dynamic obj, int version, ref Meta meta)
        {
            IToken userToken = new Helper().VerifyToken(obj.Token?.ToString(), ref meta);
            if (userToken == null)
            {
                meta.ErrorCode = ErrorCode.ErrorToken.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ErrorToken);
            }
            else
            {
                try
                {
                    //开启事务
                    var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();

                    //声明一个ActionResult,用来判断事务是否成功回滚
                    ActionResult result;
                    using (ITransaction transaction = unitOfWork.BeginTransaction())
                    {
                        // The true flag makes this Ninject constructor argument inherited, so it
                        // also reaches dependencies resolved for the requested service.
                        var paraUnitOfWork =
                         new Ninject.Parameters.ConstructorArgument("unitOfWork", unitOfWork, true);

                        Guid orderId = new Guid(obj.OrderId.ToString());
                        var user = Ioc.Kernel.Get<IUserRepository>().First(t => t.UserId == userToken.UserId);
                        // FirstOrDefault gives null for an unknown id, which returns NoEntity. The
                        // includes load the payment record and its payments that both branches
                        // below read.
                        var order = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(t => t.Client).Include(t => t.Client.Logon).Include(t => t.ServiceType).Include(t => t.PaymentRecord).Include(t => t.PaymentRecord.Payments).Include(t => t.Agent).Include(t => t.Coupon).Include(t => t.Refunds).FirstOrDefault(t => t.Id == orderId);
                        if (order == null)
                        {
                            meta.ErrorCode = ErrorCode.NoEntity.GetHashCode().ToString();
                            meta.ErrorMsg = "订单不存在";
                            return;
                        }
                        // Every OrderActivityNg linked to the order is deleted, one Delete call
                        // per row, before the payment is recorded.
                        IList<OrderActivityNg> orderActivityNgs = Ioc.Kernel.Get<IOrderActivityNgRepository>(paraUnitOfWork).Find(r => r.Order.Id == order.Id);
                        foreach (OrderActivityNg orderActivityNg in orderActivityNgs)
                        {
                            Ioc.Kernel.Get<IOrderActivityNgRepository>(paraUnitOfWork).Delete(orderActivityNg);
                        }

                        // This empty record is replaced in both branches below.
                        PaymentRecord paymentRecord = new PaymentRecord();
                        List<Payment> payments = new List<Payment>() { };
                        if (order.PaymentRecord == null)
                        {
                            //对于之前支付成功的，如果没有paymentrecord，新建payment
                            Payment payment = new Payment(PaymentModeEnum.Offline, Convert.ToDecimal(order.TotalPrice), null, PaymentTargetEnum.CompletePayment);
                            // The full TotalPrice counts as paid. Convert.ToDecimal of a null
                            // TotalPrice goes through the object overload and gives 0.
                            payment.AmountPaid = Convert.ToDecimal(order.TotalPrice);
                            payment.Startus = PaymentStatusEnum.Payed;
                            payments.Add(payment);
                            
                            // CreatePaymentRecord builds the record from the one-item list. Create
                            // stores it, and IsSuccessEx is then called on the same record.
                            paymentRecord = order.CreatePaymentRecord(payments);
                            paymentRecord.PayCode = PaymentModeEnum.Offline.ToString();
                            paymentRecord.Status = PaymentStatusEnum.Payed;
                            var paymentChangeBuilder = Ioc.Kernel.Get<PaymentRecordProcessor>(paraUnitOfWork);
                            paymentChangeBuilder.Create(paymentRecord);
                            paymentChangeBuilder.IsSuccessEx(paymentRecord);
                            
                        }
                        else
                        {
                            //对于之前支付成功的，如果有已支付paymentrecord，修改payment
                            paymentRecord = order.PaymentRecord;
                            // payments now refers to the record's own collection, so the loop and
                            // the Add below change the record directly.
                            payments = paymentRecord.Payments;
                            foreach (var existingPayment in payments)
                            {
                                // Every existing payment is marked Refunding, whatever its status.
                                // For example, one earlier online payment plus this call leaves
                                // two payments: the old one Refunding and a new offline one Payed
                                // for the full total.
                                existingPayment.Startus = PaymentStatusEnum.Refunding;
                            }
                            Payment payment = new Payment(PaymentModeEnum.Offline, Convert.ToDecimal(order.TotalPrice), null, PaymentTargetEnum.CompletePayment);
                            payment.AmountPaid = Convert.ToDecimal(order.TotalPrice);
                            payment.Startus = PaymentStatusEnum.Payed;
                            paymentRecord.PayCode = PaymentModeEnum.Offline.ToString();
                            paymentRecord.Status = PaymentStatusEnum.Payed;
                            payments.Add(payment);
                            var paymentChangeBuilder = Ioc.Kernel.Get<PaymentRecordProcessor>(paraUnitOfWork);
                            // Edit is used here instead of Create because the record already
                            // belongs to the order.
                            paymentChangeBuilder.Edit(paymentRecord);
                            paymentChangeBuilder.IsSuccessEx(paymentRecord);
                            
                        }
                        // ProcessIsPayOff runs after the payment change and before FinishEx sees
                        // the order.
                        order.ProcessIsPayOff(0);

                       
                        var orderFinisBuilder = Ioc.Kernel.Get<ServiceOrderProcessor>(paraUnitOfWork);
                        // SettleOrder runs only when FinishEx succeeds, and its result replaces
                        // the finish result.
                        result = orderFinisBuilder.FinishEx(order, user, version);
                        if (result.IsSuccess)
                            result = Ioc.Kernel.Get<OrderSettlementProcessor>(paraUnitOfWork).SettleOrder(order);
                       
                        if (result.IsSuccess)
                        {
                            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
                            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
                            transaction.Commit();
                        }
                        else
                        {
                            meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                            meta.ErrorMsg = result.Message;

                            // On failure RollBack is called, so the deletions and payment changes
                            // above are not committed by this call.
                            transaction.RollBack();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is logged; the exception itself propagates to the
                    // caller.
                    BELVADEX.Caller.WorkerApi.Common.Wxpay.lib.Log.Error("工人调用WorkerApi确认线下支付", e.Message);
                    throw;
                }
            }

        }
    }

}
