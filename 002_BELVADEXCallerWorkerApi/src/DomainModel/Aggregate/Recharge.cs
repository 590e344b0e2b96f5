/*
 * Records a balance top-up: who paid and as which user type, the payment mode, the amount actually
 * paid versus the amount credited, its status, the third-party transaction number, the operator
 * and the timing.
 */
using System;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 余额充值单
    /// </summary>
    public class Recharge
    {
        public int Id { get; set; }

        /// <summary>充值单号（即第三方支付的商户订单号）</summary>
        public string RechargeCode { get; set; }

        public int UserId { get; set; }

        public UserType UserType { get; set; }

        public string UserName { get; set; }

        /// <summary>实付金额</summary>
        public decimal ActualMoney { get; set; }

        /// <summary>到账金额</summary>
        public decimal Money { get; set; }

        public RechargeStatusEnum Status { get; set; }

        public PaymentModeEnum PaymentMode { get; set; }

        /// <summary>参加的充值活动</summary>
        public string Activity { get; set; }

        public DateTime ApplicationTime { get; set; }

        /// <summary>操作人 UserId</summary>
        public int Operator { get; set; }

        /// <summary>第三方交易号</summary>
        public string TransactionNo { get; set; }

        /// <summary>
        /// Unlike ApplicationTime this is nullable, so a top-up can exist with no recharge time.
        /// </summary>
        public DateTime? RechargeTime { get; set; }
    }
}
