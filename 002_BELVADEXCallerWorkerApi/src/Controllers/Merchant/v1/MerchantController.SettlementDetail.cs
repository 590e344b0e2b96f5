/*
 * Builds the detail view of one settlement record for the signed-in user. Token and Id are read
 * from a dynamic body, the token is verified through Helper, and the settlement is loaded with its
 * order and payment record only when both its Id and its UserId match. Order-income entries get a
 * payment mode and a price split, withdrawals get a cancel reason and an apply status, and manual
 * adjustments get a reward or punishment remark. Every outcome goes out in Meta, which starts as
 * Success and is replaced by the first failing check or by ServerError from the catch.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DomainModel.Repository;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using DomainModel.Enum;
using DomainModel.Aggregate.OrderAggregate;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Aggregate;
using WebApiCommon.MethodExtension;
using System.Data.Entity;
using System.Linq.Expressions;
using Ninject;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantController : ApiController
	{
        /// <summary>
        /// 结算明细
        /// </summary>
        public async Task<BaseResponse<MerchantSettlementDetailResponse>> MerchantSettlementDetail([FromBody]dynamic obj)
        {
            var response = new BaseResponse<MerchantSettlementDetailResponse>();
            if (obj == null)
            {
                response.Meta = new Meta() { ErrorCode = ((int)ErrorCode.ParameterError).ToString(), ErrorMsg = ErrorCode.ParameterError.GetDescriptionFromEnumValue() };
                return response;
            }
            var param = obj;
            var meta = new Meta() { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue() };
            try
            {
                string Token = param.Token?.ToString();
                // A token of only spaces is rejected here, while Id below is rejected only when
                // null or empty.
                if (string.IsNullOrWhiteSpace(Token))
                {
                    meta.ErrorCode = ((int)ErrorCode.TokenNullOrWhiteSpace).ToString();
                    meta.ErrorMsg = ErrorCode.TokenNullOrWhiteSpace.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                string Id = param.Id?.ToString();
                if (string.IsNullOrEmpty(Id))
                {
                    meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                    meta.ErrorMsg = $"Id，{ErrorCode.ParameterError.GetDescriptionFromEnumValue()}";
                    response.Meta = meta;
                    return response;
                }
                //验证token
                var Users = new Helper().VerifyToken(Token, ref meta);
                if (Users == null)
                {
                    response.Meta = meta;
                    return response;
                }
                // A non-numeric Id such as "abc" throws here and is answered as ServerError by the
                // catch, not as ParameterError.
                int settlementId = Convert.ToInt32(Id);
                // Matching the token's UserId as well as the Id means another user's settlement is
                // reported as not found rather than returned.
                var merchantSettlement = await Ioc.Kernel.Get<IMerchantSettlementRepository>()
                    .All
                    .Include(r => r.Order)
                    .Include(r => r.Order.PaymentRecord)
                    .FirstOrDefaultAsync(ws => ws.Id == settlementId && ws.UserId == Users.UserId);
                if (merchantSettlement == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.ParameterError).ToString();
                    meta.ErrorMsg = $"settlementId={settlementId}，{ErrorCode.ParameterError.GetDescriptionFromEnumValue()}";
                    response.Meta = meta;
                    return response;
                }
                var data = new MerchantSettlementDetailResponse();
                data.BillNumber = merchantSettlement.BillNumber;
                data.Id = merchantSettlement.Id.ToString();
                data.IsMinus = merchantSettlement.IsMinus.ToString();
                data.OrderId = merchantSettlement.Order?.Id.ToString();
                // serviceAmount keeps its default of zero throughout, so the subtraction near the
                // end leaves the settlement amount unchanged.
                decimal serviceAmount = default(decimal);
                //订单结算
                if (merchantSettlement.TradeType == TradeTypeEnum.OrderPay && merchantSettlement.SettlementType == SettlementTypeEnum.OrderIncome)
                {
                    #region 订单信息
                    // This branch reads Order without a null check, so an order-income settlement
                    // with no order throws and ends in the catch.
                    if (merchantSettlement.Order.IsPayOffline)
                    {
                        data.PaymentMode = "线下交易";
                    }
                    else
                    {
                        data.PaymentMode = "在线交易";
                    }
                    var joinOrderDetailInfo = await Ioc.Kernel.Get<IOrderSettlementRepository>()
                        .All
                        .Include(x => x.Order)
                        .FirstOrDefaultAsync(o => o.Order.Id == merchantSettlement.Order.Id);
                    // A record finished after the fixed cut-off takes its amounts from the stored
                    // settlement figures; otherwise they are worked out from the order's total and
                    // provider share.
                    if (joinOrderDetailInfo != null && joinOrderDetailInfo.OrderFinishTime > new DateTime(2016, 12, 15))//结算依据
                    {
                        data.TotalPrice = joinOrderDetailInfo.ProviderReceivable.HasValue ? joinOrderDetailInfo.ProviderReceivable.ToString() : null;
                        data.PercentageAmount = joinOrderDetailInfo.PercentageAmount.HasValue ? joinOrderDetailInfo.PercentageAmount.ToString() : null;
                    }
                    else
                    {
                        data.TotalPrice = merchantSettlement.Order?.TotalPrice?.ToString();
                        // For example, a TotalPrice of 100 and a ServiceProviderPercentage of 0.85
                        // give a provider share of 85.00 and a PercentageAmount of 15.00.
                        decimal providerAmount = Convert.ToDecimal(merchantSettlement.Order.OrderPercentage.ServiceProviderPercentage) * merchantSettlement.Order.TotalPrice.Value;
                        providerAmount = Math.Round(providerAmount, 2);
                        data.PercentageAmount = (merchantSettlement.Order.TotalPrice.Value - providerAmount).ToString();
                    }


                    // These lines run after either path and overwrite TotalPrice and
                    // PercentageAmount, working back from the settlement amount instead.
                    decimal price = merchantSettlement.SettlementAmount ?? decimal.Zero;
                    data.SettlementAmount = price.ToAppDisplay();
                    // A missing percentage counts as 1, and a percentage of zero makes the
                    // division below throw, which ends in ServerError.
                    decimal percent = Math.Round(Convert.ToDecimal(merchantSettlement.Order.OrderPercentage.ServiceProviderPercentage.HasValue ? merchantSettlement.Order.OrderPercentage.ServiceProviderPercentage.Value : 1), 2);
                    // For example, a SettlementAmount of 85 with a percentage of 0.85 gives a
                    // TotalPrice of 100 and a PercentageAmount of 15; with a percentage of 1 the
                    // difference is zero, so PercentageAmount is null.
                    decimal price1 = price / percent;
                    data.TotalPrice = price1.ToAppDisplay();
                    data.PercentageAmount = price1 - price <= decimal.Zero ? null : (price1 - price).ToAppDisplay();
                    #endregion
                }
                if (merchantSettlement.TradeType == TradeTypeEnum.Withdrawals)
                {
                    // Withdrawal records are matched by WithdrawalCode against the settlement's
                    // TradeNo, and a blank cancel reason leaves OtherInfo unset.
                    var accountWithdrawls = Ioc.Kernel.Get<IAccountWithdrawalsRepository>().First(r => r.WithdrawalCode == merchantSettlement.TradeNo);
                    if (accountWithdrawls != null)
                    {
                        if (!string.IsNullOrWhiteSpace(accountWithdrawls.CancelReason))
                        {
                            data.OtherInfo = accountWithdrawls?.CancelReason;
                        }
                    }
                }

                // The remark is looked up only when SettlementType and TradeType are both
                // ManualDecrease or both ManualIncome; it is matched by Code against TradeNo and
                // is null when no record is found.
                if ((merchantSettlement.SettlementType == SettlementTypeEnum.ManualDecrease && merchantSettlement.TradeType == TradeTypeEnum.ManualDecrease) || (merchantSettlement.SettlementType == SettlementTypeEnum.ManualIncome && merchantSettlement.TradeType == TradeTypeEnum.ManualIncome))
                {
                    var remark = Ioc.Kernel.Get<IRewardAndPunishMoneyRepository>().All.FirstOrDefault(o => merchantSettlement.TradeNo == o.Code);
                    data.RewardOrPunishmentReason = remark?.Remark;
                }
                if (merchantSettlement.SettlementAmount != null)
                {
                    // Whenever SettlementAmount has a value, this replaces the display text set in
                    // the order-income branch with the plain decimal text.
                    data.SettlementAmount = (merchantSettlement.SettlementAmount.Value - serviceAmount).ToString();
                }
                // A missing settlement time gives an empty string rather than null.
                data.SettlementTime = merchantSettlement.SettlementTime != null ? merchantSettlement.SettlementTime.Value.ConvertDateTime() : "";
                data.SettlementType = merchantSettlement.SettlementType.GetDescriptionFromEnumValue();
                if (merchantSettlement.TradeType == TradeTypeEnum.Withdrawals)
                {
                    var accountWithdrawls = Ioc.Kernel.Get<IAccountWithdrawalsRepository>().First(r => r.WithdrawalCode == merchantSettlement.TradeNo);
                    // Failed and rejected withdrawals share the OperateFail description, and other
                    // statuses show their own; the lookup result is used without a null check, so
                    // a missing record ends in ServerError.
                    switch (accountWithdrawls.ApplyStatus)
                    {
                        case ApplyStatusEnum.OperateFail:
                        case ApplyStatusEnum.OperateReject:
                            data.StatusNote = ApplyStatusEnum.OperateFail.GetDescriptionFromEnumValue();
                            break;
                        default:
                            data.StatusNote = accountWithdrawls.ApplyStatus.GetDescriptionFromEnumValue();
                            break;
                    }
                }
                else if (merchantSettlement.IsLockedBalance)
                {
                    // Only entries that are not withdrawals can show the frozen note, and other
                    // entries leave StatusNote unset.
                    data.StatusNote = "冻结中";
                }

                data.TradeNo = merchantSettlement.TradeNo;
                // Recharge, bond and deposit settlement types send a null trade number instead of
                // the stored one.
                if (merchantSettlement.SettlementType == SettlementTypeEnum.MerchantRecharge || merchantSettlement.SettlementType == SettlementTypeEnum.OnLineOrderBond || merchantSettlement.SettlementType == SettlementTypeEnum.DepositRecharge || merchantSettlement.SettlementType == SettlementTypeEnum.ReplenishmentDeposit || merchantSettlement.SettlementType == SettlementTypeEnum.ReplenishmentDepositGold)
                {
                    data.TradeNo = null;
                }
                // Joins the two enum descriptions with " - ", trade type first.
                data.TradeNote = merchantSettlement.TradeType.GetDescriptionFromEnumValue() + " - " + merchantSettlement.SettlementType.GetDescriptionFromEnumValue();
                data.TradeType = merchantSettlement.TradeType.GetDescriptionFromEnumValue();
                // Body is set only after every field is filled, so any exception above leaves it
                // unset.
                response.Body = data;
            }
            catch (Exception ex)
            {
                // Every exception is logged and reported as ServerError, with both code and
                // message overwritten.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ((int)ErrorCode.ServerError).ToString();
                meta.ErrorMsg = ErrorCode.ServerError.GetDescriptionFromEnumValue();
            }
            response.Meta = meta;
            return response;
        }
    }
}
