/*
 * Serves a merchant's settlement history and worker roster through POST actions on the merchant
 * controller. These cover a paged settlement list, one settlement's detail rows, a paged worker
 * list, one worker's profile, the service catalogue for a level, and adding or removing a worker.
 * Every action builds a BaseResponse whose Meta starts as Success. The token-guarded actions read
 * Token from the JSON body, verify it with Helper.VerifyToken, and scope settlement and worker
 * lookups to the token's UserId. Early exits set Meta and return at once, while an exception is
 * logged and turns Meta into Unknown, which is attached after the try block. Settlement data come
 * from repositories resolved from the Ninject kernel or from query fields of the controller, and
 * worker changes are delegated to the _merchant field with meta passed by ref.
 */
using System;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using DomainModel.Repository;
using BELVADEX.Caller.WorkerApi.Framework.Merchant;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.WorkerApi.Models.Client;
using System.Threading.Tasks;
using DomainModel.Aggregate;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Enum;
using BELVADEX.Caller.WorkerApi.Framework.QueryModel.Merchants;
using WorkerService = BELVADEX.Caller.WorkerApi.Framework.QueryModel.Merchants.WorkerServiceInfo;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.DI;
using Newtonsoft.Json;
using DomainModel.Aggregate.PaymentsAggregate;
using System.Web;
using WebApiCommon.MethodExtension;
using DomainModel;
using System.Collections.Generic;
using BELVADEX.Caller.Data;
using System.Web.Http.Cors;
using BELVADEX.Caller.WorkerApi.Models.UploadImg;
using System.Web.Http.ModelBinding;
using System.IO;
using System.Net.Http;
using System.Data.Entity;
using Ninject;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantController : ApiController
    {

        /// <summary>
        /// 商户结算记录列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantSettlementInfoListResponse>> MySettlemetListEx(Newtonsoft.Json.Linq.JObject obj)
        {
            BaseResponse<MerchantSettlementInfoListResponse> res = new BaseResponse<MerchantSettlementInfoListResponse>();

            // A null body is rejected before the try block, so it gets Params_Error rather than
            // the Unknown code that a later exception would produce.
            if(obj==null)
            {
                res.Meta = new Meta
                { 
                    ErrorCode = ErrorCode.Params_Error.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Params_Error)                //"参数错误"
                };
                return res;
            }

            // Reading through dynamic lets fields such as Token and PageIndex be accessed by name
            // on the JObject. Each access yields that property's token, or null when the property
            // is absent.
            dynamic acceptform = obj;

            // meta is shared by every later step. Early exits overwrite it, VerifyToken may
            // rewrite it through ref, and the catch replaces it with Unknown.
            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)                //"Success"
            };

            try
            {
                // The null-conditional means a missing Token field falls into the invalid-token
                // response rather than throwing.
                string tokenStr = acceptform.Token?.ToString();

                // IsNullOrWhiteSpace also rejects a Token made only of spaces.
                if (string.IsNullOrWhiteSpace(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.System_AccessTokenIsInvalid.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.System_AccessTokenIsInvalid);          //"AccessToken无效";
                    res.Meta = meta;
                    return res;
                }
                Helper helper = new Helper();
                // On failure VerifyToken writes its own error code into meta through the ref
                // parameter, so meta is returned as is.
                IToken token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                string _pageIndex = acceptform.PageIndex?.ToString();
                string _pageSize = acceptform.PageSize?.ToString();

                // Because of the null-conditional reads above, an absent PageIndex or PageSize
                // reaches this check as null, the same as an empty string, and both get
                // Params_Error.
                if (string.IsNullOrEmpty(_pageIndex) || string.IsNullOrEmpty(_pageSize))
                {
                    meta.ErrorCode = ErrorCode.Params_Error.GetHashCode().ToString();                       //"10"
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Params_Error);        //"参数错误"
                    res.Meta = meta;
                    return res;
                }

                int pageIndex;
                // Empty values were already rejected above, so this fallback to page 1 applies
                // only when the text is not an integer, e.g. "abc".
                if (string.IsNullOrEmpty(_pageIndex) || !int.TryParse(_pageIndex, out pageIndex))
                {
                    pageIndex = 1;
                }


                int pageSize;
                // As with pageIndex, the fallback to 10 only covers non-numeric text, since empty
                // text has already returned Params_Error.
                if (string.IsNullOrEmpty(_pageSize) || !int.TryParse(_pageSize, out pageSize))
                {
                    pageSize = 10;
                }

                // The response starts with an empty List, so the no-records branch below can
                // return it as the body unchanged.
                MerchantSettlementInfoListResponse settlementInfoResponseList = new MerchantSettlementInfoListResponse();
                // Loads every settled, non-deleted record of the token's merchant, newest
                // settlement first. Order is included so the TotalPrice check and the
                // Order.OrderCode lookup below can read it after loading.
                var q = Ioc.Kernel.Get<IMerchantSettlementRepository>().All.Include(x => x.Order).Where(o => o.UserId == token.UserId && o.IsDelete == false && o.IsSettled == true).OrderByDescending(w => w.SettlementTime);
                List<MerchantSettlement> merchantSettlementList = await q.ToListAsync();
                // An empty result is a success with an empty list body, not an error.
                if (merchantSettlementList == null || merchantSettlementList.Count == 0)
                {
                    meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();                       //"0"
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);        //"Success"
                    res.Meta = meta;
                    res.Body = settlementInfoResponseList;
                    return res;
                }
                // Paging happens in memory after the full list is loaded. For example, pageIndex 3
                // with pageSize 10 skips 20 rows and takes 10. A page past the end yields an empty
                // list that is still reported as success.
                merchantSettlementList = merchantSettlementList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();

                // No lower bound is applied to the page values. pageIndex 0 gives Skip(-10), which
                // LINQ treats as skipping nothing, so the first page comes back. A pageSize of 0
                // or less makes Take return nothing, so this loop does not run.
                foreach (var merchantSettlement in merchantSettlementList) //遍历列表
                {
                    // Each settlement on the page becomes one response item, kept in the
                    // newest-first order of the query, with amounts, times and enums turned into
                    // display text.
                    MerchantSettlementInfoResponse settlementInfoResponse = new MerchantSettlementInfoResponse();
                    settlementInfoResponse.Id = merchantSettlement.Id.ToString();
                    //是否为减项
                    settlementInfoResponse.IsMinus = merchantSettlement.IsMinus.ToString();
                    //结款/扣款金额
                    decimal settle = merchantSettlement.SettlementAmount != null ? merchantSettlement.SettlementAmount.Value : 0;

                    // A null SettlementAmount is shown as zero, and the amount is passed through
                    // ToAppDisplay without a sign.
                    settlementInfoResponse.SettlementAmount = settle.ToAppDisplay();
                    // TotalPrice is filled only for settlements linked to an order. It holds the
                    // same settlement amount, not a field read from the order.
                    if (merchantSettlement.Order != null)
                    {
                        settlementInfoResponse.TotalPrice = settle.ToAppDisplay();
                    }

                    //结算完成时间
                    settlementInfoResponse.SettlementTime = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : "";

                    //结款/扣款类型
                    settlementInfoResponse.SettlementType = (merchantSettlement.SettlementType == SettlementTypeEnum.Merchant_Deduct || merchantSettlement.SettlementType == SettlementTypeEnum.Merchant_Reward) ? EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.SettlementType) + "(查看详情)" : EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.SettlementType);

                    //结款/扣款交易方式
                    settlementInfoResponse.TradeType = EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.TradeType);

                    //状态说明
                    //1.当交易方式为提现时，需注明：待提现、提现成功、提现失败
                    //2.当结算类型为冻结或者解冻时，需注明  冻结中
                    if (merchantSettlement.TradeType == TradeTypeEnum.Balance)
                    {
                        // For balance trades, the settlement's TradeNo is matched against
                        // WithdrawalCode to find the AccountWithdrawals row, and that row's
                        // ApplyStatus decides the status note.
                        string tradeno = merchantSettlement.TradeNo;
                        // The repository is resolved from the Ninject kernel inside the loop, so
                        // each balance-trade settlement on the page does its own withdrawal
                        // lookup.
                        AccountWithdrawals accountWithdrawalInfo = Ioc.Kernel.Get<IAccountWithdrawalsRepository>().First(r => r.WithdrawalCode == tradeno);
                        //state: 状态(1未处理、2.提现中、3.提现处理成功、4.提现处理失败，5(已取消))
                        switch (accountWithdrawalInfo.ApplyStatus)
                        {
                            // Send and InDealWith both show the InDealWith description, so a
                            // merchant sees one "in progress" wording for either state.
                            case ApplyStatusEnum.Send:
                            case ApplyStatusEnum.InDealWith:
                                settlementInfoResponse.StatusNote = EnumHelper.GetDescriptionFromEnumValue(ApplyStatusEnum.InDealWith);
                                break;
                            default:
                                // Any other status, for example Complete, shows its own enum
                                // description.
                                settlementInfoResponse.StatusNote = EnumHelper.GetDescriptionFromEnumValue(accountWithdrawalInfo.ApplyStatus);
                                break;
                        }
                    }
                    else if (merchantSettlement.IsLockedBalance)
                    {
                        // This branch is reached only for non-balance trades. A balance trade
                        // takes the withdrawal branch above even when IsLockedBalance is true,
                        // because the else-if chain checks TradeType first.
                        settlementInfoResponse.StatusNote = "冻结中";
                    }
                    else if (merchantSettlement.SettlementType == SettlementTypeEnum.Merchant_Balance)
                    {
                        // Balance-type settlements that are neither balance trades nor locked are
                        // labelled with the description of their settlement type.
                        settlementInfoResponse.StatusNote = EnumHelper.GetDescriptionFromEnumValue(SettlementTypeEnum.Merchant_Balance);
                    }
                    else if (merchantSettlement.TradeType == TradeTypeEnum.Wallet && merchantSettlement.SettlementType == SettlementTypeEnum.NORMAL)
                    {
                        // Wallet payouts for NORMAL settlements look up the order's payment record
                        // by OrderCode. This reads Order, which the Include on the query loaded
                        // together with the settlement.
                        var records = Ioc.Kernel.Get<IPaymentRecordRepository>().First(x => x.OrderCode == merchantSettlement.Order.OrderCode);

                        // The null-conditionals make a missing record or a missing Payments list
                        // count as not offline. The note is set only when some payment of the
                        // record used the offline mode, and otherwise StatusNote stays unset for
                        // this row.
                        bool IsPayOffline = records?.Payments?.Find(r => r.PaymentMode == PaymentModeEnum.Offline) != null;
                        if (IsPayOffline)
                        {
                            settlementInfoResponse.StatusNote = "线下交易";
                        }
                    }
                    // Items are appended in the paged order, so the client receives them newest
                    // first.
                    settlementInfoResponseList.List.Add(settlementInfoResponse);
                }
                // Body is set only after the whole loop finishes. After an exception the response
                // carries no body, and Meta becomes Unknown.
                res.Body = settlementInfoResponseList;
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the caller sees only the generic
                // Unknown code and description.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unknown);
            }
            // Meta is assigned after the catch, so an exception replaces the success code with
            // Unknown.
            res.Meta = meta;
            return res;
        }


        /// <summary>
        /// 商户结算记录详情
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantSettlementDetailResponse>> MySettlemetDetail(Newtonsoft.Json.Linq.JObject obj)
        {
            BaseResponse<MerchantSettlementDetailResponse> res = new BaseResponse<MerchantSettlementDetailResponse>();

            // There is no null-body check here. A null obj makes the Token read throw a binding
            // error, which the catch reports as Unknown.
            dynamic acceptform = obj;

            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)                //"Success"
            };

            try
            {
                // Unlike the list endpoint, a missing Token field throws here and is reported as
                // Unknown by the catch, not as an invalid token.
                string tokenStr = acceptform.Token.ToString();

                // Reached only for a Token that is present but blank, for example "  ".
                if (string.IsNullOrWhiteSpace(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.System_AccessTokenIsInvalid.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.System_AccessTokenIsInvalid);          //"AccessToken无效";
                    res.Meta = meta;
                    return res;
                }

                Helper helper = new Helper();
                IToken token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                // SettlementId is read without a null-conditional. A missing field throws and
                // yields Unknown, while a blank value returns Settlement_isnotexist.
                string _settlementId = acceptform.SettlementId.ToString();
                if (string.IsNullOrWhiteSpace(_settlementId))
                {
                    meta.ErrorCode = ErrorCode.Settlement_isnotexist.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Settlement_isnotexist);          //"商户结算记录不存在";
                    res.Meta = meta;
                    return res;
                }



                // Scalar fields are filled first, then SettlementDetail rows are added according
                // to the settlement type and trade type.
                MerchantSettlementDetailResponse detailResponse = new MerchantSettlementDetailResponse();

                // A malformed id makes Convert.ToInt32 throw FormatException, which surfaces
                // as Unknown.
                int settlementId = Convert.ToInt32(_settlementId);
                // Filtering on UserId limits a merchant to its own records. FirstAsync throws when
                // nothing matches, so an unknown or foreign id is reported as Unknown.
                MerchantSettlement merchantSettlement = await this._merchantSettlementListQuery.FirstAsync(wr => wr.Id == settlementId && wr.UserId == token.UserId);
                detailResponse.Id = merchantSettlement.Id.ToString();
                //结款/扣款金额
                decimal settle = merchantSettlement.SettlementAmount != null ? merchantSettlement.SettlementAmount.Value : 0;
                //分计算结款/扣款金额   需保留小数2位
                decimal settlementAmount = Math.Round(settle * 100 / 100, 2, MidpointRounding.AwayFromZero);

                // The detail amount carries an explicit sign taken from IsMinus. The list view
                // shows the amount unsigned.
                if (merchantSettlement.IsMinus)
                {
                    // Rounding keeps two decimals, away from zero. For example, 12.345 becomes
                    // 12.35, and with IsMinus true it is shown as "-" followed by the ToAppDisplay
                    // text of 12.35. A null amount becomes "+" plus the display of zero.
                    detailResponse.SettlementAmount = "-" + settlementAmount.ToAppDisplay();
                }
                else
                {
                    detailResponse.SettlementAmount = "+" + settlementAmount.ToAppDisplay();
                }


                // As in the list, TotalPrice is the unrounded settlement amount, and it is set
                // only when an order is linked.
                if (merchantSettlement.Order != null)
                {
                    detailResponse.TotalPrice = settle.ToAppDisplay();
                }

                //结算完成时间
                detailResponse.SettlementTime = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : "";

                // Balance settlements, rewards and all other types each build a different set of
                // title/content rows. The order of rows added is the order the client displays.
                switch (merchantSettlement.SettlementType)
                {
                    // Merchant_Balance with a balance trade produces withdrawal rows. With any
                    // other trade type it produces deduction rows: trade type, reason, operator
                    // and time.
                    case SettlementTypeEnum.Merchant_Balance:
                        switch (merchantSettlement.TradeType)
                        {
                            case TradeTypeEnum.Balance:
                                // The account row shows the stored channel text, and the method
                                // row shows the description of the channel enum.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "提现账户",
                                    Content = merchantSettlement.ReceivablesChannelTypeStr
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "提现方式",
                                    Content = EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.ReceivablesChannelType)
                                });
                                //提现渠道
                                switch (merchantSettlement.ReceivablesChannelType)
                                {
                                    // Transfer channels are shown as their base payment channel,
                                    // so WECHATPAYTRANSFER displays as WECHATPAY and
                                    // ALIPAYTRANSFER as ALIPAY. Any other channel adds no channel
                                    // row.
                                    case ChannelTypeEnum.WECHATPAYTRANSFER:
                                        detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                        {
                                            Title = "提现渠道",
                                            Content = EnumHelper.GetDescriptionFromEnumValue(ChannelTypeEnum.WECHATPAY)
                                        });
                                        break;
                                    case ChannelTypeEnum.ALIPAYTRANSFER:
                                        detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                        {
                                            Title = "提现渠道",
                                            Content = EnumHelper.GetDescriptionFromEnumValue(ChannelTypeEnum.ALIPAY)
                                        });
                                        break;
                                }

                                // Both the application-time row and the processing-time row show
                                // SettlementTime, and an absent time shows as an empty string.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "提现申请时间",
                                    Content = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : ""
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "提现处理时间",
                                    Content = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : ""
                                });
                                break;
                            default:
                                // For non-balance trades in this case, SettlementMemo is presented
                                // as the deduction reason and ManageName as the operator.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "交易方式",
                                    Content = EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.TradeType)
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "扣款原因",
                                    Content = merchantSettlement.SettlementMemo
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "操作人",
                                    Content = merchantSettlement.ManageName
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "扣款时间",
                                    Content = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : ""
                                });
                                break;
                        }
                        break;
                    //奖励
                    case SettlementTypeEnum.Merchant_Reward:
                        // Only a balance trade adds the trade-type row. Other trade types go
                        // straight to the reason, operator and time rows that follow the switch.
                        switch (merchantSettlement.TradeType)
                        {
                            //余额
                            case TradeTypeEnum.Balance:
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "交易方式",
                                    Content = EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.TradeType)
                                });
                                break;
                        }
                        // SettlementMemo is shown as the reward reason for every trade type, and
                        // ManageName as the operator.
                        detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                        {
                            Title = "服务奖励原因",
                            Content = merchantSettlement.SettlementMemo
                        });
                        detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                        {
                            Title = "操作人",
                            Content = merchantSettlement.ManageName
                        });
                        detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                        {
                            Title = "服务奖励时间",
                            Content = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : ""
                        });
                        break;
                    default:
                        // Wallet trades show the stored channel text as payment method, and every
                        // other trade type shows the trade type description.
                        if (merchantSettlement.TradeType == TradeTypeEnum.Wallet)
                        {
                            detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                            {
                                Title = "支付方式",
                                Content = merchantSettlement.ReceivablesChannelTypeStr
                            });

                        }
                        else
                        {
                            detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                            {
                                Title = "交易方式",
                                Content = EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.TradeType)
                            });
                        }
                        //判断结算是否为待转账
                        if (merchantSettlement.TradeType == TradeTypeEnum.Balance)
                        {
                            // This is the same withdrawal match as in the list, here through the
                            // controller's _accountWithdrawalsQuery field. The withdrawal's own
                            // ChannelTypeStr and ChannelType, not the settlement's, drive the
                            // account and method rows.
                            string tradeno = merchantSettlement.TradeNo;
                            AccountWithdrawals accountWithdrawalInfo = this._accountWithdrawalsQuery.First(r => r.WithdrawalCode == tradeno);

                            detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                            {
                                Title = "提现账户",
                                Content = accountWithdrawalInfo.ChannelTypeStr
                            });
                            // As in the Merchant_Balance case, transfer channels map to the
                            // description of their base channel, and any other channel adds no
                            // method row.
                            switch (accountWithdrawalInfo.ChannelType)
                            {
                                case ChannelTypeEnum.WECHATPAYTRANSFER:
                                    detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                    {
                                        Title = "提现方式",
                                        Content = EnumHelper.GetDescriptionFromEnumValue(ChannelTypeEnum.WECHATPAY)
                                    });
                                    break;
                                case ChannelTypeEnum.ALIPAYTRANSFER:
                                    detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                    {
                                        Title = "提现方式",
                                        Content = EnumHelper.GetDescriptionFromEnumValue(ChannelTypeEnum.ALIPAY)
                                    });
                                    break;
                            }

                            // The application time is the settlement time, not a time read from
                            // the withdrawal.
                            detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                            {
                                Title = "提现申请时间",
                                Content = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : ""
                            });
                            // The processing time row appears only once the withdrawal is
                            // Complete.
                            if (accountWithdrawalInfo.ApplyStatus == ApplyStatusEnum.Complete)
                            {
                                // This row shows the same settlement time as the application row.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "提现处理时间",
                                    Content = merchantSettlement.SettlementTime != null ? Utility.ConvertDateTime(merchantSettlement.SettlementTime.Value) : ""
                                });
                            }

                            //state: 状态(1未处理、2.提现中、3.提现处理成功、4.提现处理失败，5(已取消))
                            switch (accountWithdrawalInfo.ApplyStatus)
                            {
                                // Here WaitingForAudit also counts as in progress, while the list
                                // view only groups Send and InDealWith.
                                case ApplyStatusEnum.Send:
                                case ApplyStatusEnum.InDealWith:
                                case ApplyStatusEnum.WaitingForAudit:
                                    // All three grouped statuses display the InDealWith
                                    // description under the withdrawal-status title.
                                    detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                    {
                                        Title = "提现状态",
                                        Content = EnumHelper.GetDescriptionFromEnumValue(ApplyStatusEnum.InDealWith)
                                    });
                                    break;
                                default:
                                    // Other statuses, for example Complete, display their own
                                    // description.
                                    detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                    {
                                        Title = "提现状态",
                                        Content = EnumHelper.GetDescriptionFromEnumValue(accountWithdrawalInfo.ApplyStatus)
                                    });
                                    break;
                            }

                            // The remark row is added only when the withdrawal carries a non-blank
                            // mark.
                            if (!string.IsNullOrWhiteSpace(accountWithdrawalInfo.Mark))
                            {
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "备注",
                                    Content = accountWithdrawalInfo.Mark
                                });
                            }
                        }
                        else if (merchantSettlement.TradeType == TradeTypeEnum.Wallet && merchantSettlement.SettlementType == SettlementTypeEnum.NORMAL)
                        {
                            //银联与 支付宝、微信支付
                            var records = this._paymentRecordQuery.First(x => x.OrderId == merchantSettlement.Order.Id);

                            // Here the payment record is found by OrderId, while the list finds it
                            // by OrderCode. Each of the four Find calls returns its first match or
                            // null, and also null when the record or its Payments is missing.
                            // aliWechatPayment is the first payment not on UnionPay, so a QuickPay
                            // payment can be picked here as well.
                            var aliWechatPayment = records?.Payments?.Find(r => r.ChannelType != ChannelTypeEnum.UNIONPAY);
                            bool IsPayOffline = records?.Payments?.Find(r => r.PaymentMode == PaymentModeEnum.Offline) != null;
                            var unionPayPayment = records?.Payments?.Find(r => r.ChannelType == ChannelTypeEnum.UNIONPAY);
                            var quickpayment = records?.Payments?.Find(r => r.ChannelType == ChannelTypeEnum.QUICKPAY);

                            // At most one payment block is shown. Offline payment wins, then a
                            // non-UnionPay payment that has a fee, then UnionPay, then QuickPay.
                            if (IsPayOffline)
                            {
                                // An offline payment replaces the fee rows with the worker's name
                                // and worker code. Each falls back to an empty string when Worker
                                // or that field is null.
                                detailResponse.StatusNote = "线下交易";
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "工人姓名",
                                    Content = merchantSettlement.Worker != null && merchantSettlement.Worker.Name != null ? merchantSettlement.Worker.Name : ""
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "工人ID",
                                    Content = merchantSettlement.Worker != null && merchantSettlement.Worker.WorkerCode != null ? merchantSettlement.Worker.WorkerCode : ""
                                });
                            }
                            else if (aliWechatPayment != null && aliWechatPayment.Fee != null)
                            {
                                // A non-UnionPay payment with a fee shows the amount paid, the fee
                                // and the rate. The rate is the default string form of ChargeRate
                                // followed by "%".
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "交易金额",
                                    Content = aliWechatPayment.AmountPaid.ToAppDisplay()
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "手续费",
                                    Content = (aliWechatPayment.Fee ?? 0).ToAppDisplay()
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "结算费率",
                                    Content = aliWechatPayment.ChargeRate + "%"
                                });
                            }
                            else if (unionPayPayment != null)
                            {
                                // Reached when no payment was offline and no non-UnionPay payment
                                // carried a fee. A missing UnionPay fee is shown as zero.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "交易金额",
                                    Content = unionPayPayment.AmountPaid.ToAppDisplay()
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "手续费",
                                    Content = (unionPayPayment.Fee ?? 0).ToAppDisplay()
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "结算费率",
                                    Content = unionPayPayment.ChargeRate + "%"
                                });
                            }
                            else if (quickpayment != null)
                            {
                                // Reached only when no earlier branch matched. Any QuickPay
                                // payment also makes aliWechatPayment non-null, so this branch
                                // means the first non-UnionPay payment had no fee and no UnionPay
                                // payment exists.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "交易金额",
                                    Content = quickpayment.AmountPaid.ToAppDisplay()
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "手续费",
                                    Content = (quickpayment.Fee ?? 0).ToAppDisplay()
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "结算费率",
                                    Content = quickpayment.ChargeRate + "%"
                                });
                            }


                            // The order rows follow the payment rows: order code, order total,
                            // creation time shown as the service time, and the address.
                            if (merchantSettlement.Order != null)
                            {
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "订单编号",
                                    Content = merchantSettlement.Order.OrderCode ?? ""
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "订单金额",
                                    Content = merchantSettlement.Order.TotalPrice.ToAppDisplay()
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "服务时间",
                                    Content = Utility.ConvertDateTime(merchantSettlement.Order.CreateTime)
                                });
                                //服务地址
                                string address = "";
                                // The order's stored address text is parsed. The address row is
                                // filled only when parsing yields a Detail, and then Address and
                                // Detail are joined with no separator. Otherwise the row is
                                // present but empty.
                                AddressInfo addressInfo = AddressInfo.Parse(merchantSettlement.Order.AddressInfo);
                                if (addressInfo != null && addressInfo.Detail != null)
                                {
                                    address = addressInfo.Address + addressInfo.Detail;
                                }
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "服务地址",
                                    Content = address
                                });
                            }


                            // The refund is matched by this settlement's TradeNo against refund
                            // codes across payment records.
                            var refundinfo = this._paymentRecordQuery.Include(x => x.Refunds).First(x => x.Refunds.FirstOrDefault(r => r.RefundCode == merchantSettlement.TradeNo) != null);
                            //订单存在退款
                            if (refundinfo != null)
                            {
                                // Each refund row searches Refunds again for the same RefundCode
                                // and takes the first match each time, so all four rows describe
                                // the same refund.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "退款金额",
                                    Content = refundinfo?.Refunds.First(r => r.RefundCode == merchantSettlement.TradeNo).RefundPrice.ToAppDisplay()
                                });
                                // RefundCheckStatus is cast to RefundCheckStatusEnum before its
                                // description is looked up.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "退款状态",
                                    Content = EnumHelper.GetDescriptionFromEnumValue((RefundCheckStatusEnum)(refundinfo?.Refunds.First(r => r.RefundCode == merchantSettlement.TradeNo).RefundCheckStatus))
                                });
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "退款申请时间",
                                    Content = Utility.ConvertDateTime(refundinfo.Refunds.First(r => r.RefundCode == merchantSettlement.TradeNo).CreateDateTime)
                                });
                                // A refund that has not been handled has a null HandleDateTime and
                                // shows an empty processing time.
                                detailResponse.SettlementDetail.Add(new SettlementDetailResponse
                                {
                                    Title = "退款处理时间",
                                    Content = refundinfo.Refunds.First(r => r.RefundCode == merchantSettlement.TradeNo).HandleDateTime == null ? "" : Utility.ConvertDateTime(refundinfo.Refunds.First(r => r.RefundCode == merchantSettlement.TradeNo).HandleDateTime.Value)
                                });
                            }
                            else
                            {
                                // The status note is set only when no refund matched. NORMAL
                                // settlements get an empty note and other types get their
                                // description.
                                switch (merchantSettlement.SettlementType)
                                {
                                    case SettlementTypeEnum.NORMAL:
                                        detailResponse.StatusNote = "";
                                        break;
                                    default:
                                        detailResponse.StatusNote = EnumHelper.GetDescriptionFromEnumValue(merchantSettlement.SettlementType);
                                        break;
                                }
                            }
                        }
                        break;
                }

                // The body is attached only after all rows are built. An exception partway through
                // leaves no body and reports Unknown.
                res.Body = detailResponse;
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unknown);
            }
            res.Meta = meta;
            return res;
        }

        /// <summary>
        /// 工人列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantWorkerListResponse>> MyWorkerList(Newtonsoft.Json.Linq.JObject obj)
        {
            BaseResponse<MerchantWorkerListResponse> res = new BaseResponse<MerchantWorkerListResponse>();

            // There is no null-body check. A null obj throws on the Token read and the catch
            // returns Unknown.
            dynamic acceptform = obj;


            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)                //"Success"
            };

            try
            {
                // Token, PageIndex and PageSize are read without null-conditionals, so a missing
                // field throws and returns Unknown instead of the invalid-token or Params_Error
                // code.
                string tokenStr = acceptform.Token.ToString();

                if (string.IsNullOrWhiteSpace(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.System_AccessTokenIsInvalid.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.System_AccessTokenIsInvalid);          //"AccessToken无效";
                    res.Meta = meta;
                    return res;
                }

                Helper helper = new Helper();
                IToken token = helper.VerifyToken(tokenStr, ref meta);

                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                string _pageIndex = acceptform.PageIndex.ToString();
                string _pageSize = acceptform.PageSize.ToString();

                // Only values that are present but empty reach this Params_Error branch, because
                // absent fields have already thrown.
                if (string.IsNullOrEmpty(_pageIndex) || string.IsNullOrEmpty(_pageSize))
                {
                    meta.ErrorCode = ErrorCode.Params_Error.GetHashCode().ToString();                       //"10"
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Params_Error);        //"参数错误"
                    res.Meta = meta;
                    return res;
                }


                int pageIndex;
                // Non-numeric text falls back to page 1, as in the settlement list.
                if (string.IsNullOrEmpty(_pageIndex) || !int.TryParse(_pageIndex, out pageIndex))
                {
                    pageIndex = 1;
                }


                int pageSize;
                // Non-numeric text falls back to 10 rows per page.
                if (string.IsNullOrEmpty(_pageSize) || !int.TryParse(_pageSize, out pageSize))
                {
                    pageSize = 10;
                }

                // Paging is applied to the merchant's workers, e.g. pageIndex 2 with pageSize 20
                // skips 20 and takes 20.
                var workerList = this._merchant.GetMyWorkerListByMerchantId(token.UserId).Skip((pageIndex - 1) * pageSize).Take(pageSize);

                // The response starts with an empty List, so an empty page returns a body whose
                // List has no items.
                MerchantWorkerListResponse merchantWorkerListResponse = new MerchantWorkerListResponse();
                if (workerList == null)
                {
                    res.Body = merchantWorkerListResponse;
                    return res;
                }

                foreach (var worker in workerList)
                {
                    // Each worker on the page becomes one item, with display strings in place of
                    // raw codes.
                    MerchantWorkerInfo merchantWorkerInfo = new MerchantWorkerInfo();
                    merchantWorkerInfo.Id = worker.Id.ToString();

                    // Only the head image is used, and it is prefixed with the image base URL only
                    // when a path exists.
                    var userPhoto = worker.Photos.FirstOrDefault(r => r.Type == PhotoTypeEnum.HEADIMG)?.Path;
                    if (!string.IsNullOrWhiteSpace(userPhoto))
                    {
                        // A worker without a head image leaves Photo at its default value.
                        merchantWorkerInfo.Photo = GlobalSettings.ImgBaseUrl + userPhoto;
                    }
                    merchantWorkerInfo.UserName = worker.Name ?? "";
                    // Service cities are joined with commas. For example, cities A and B give
                    // "A,B", and a worker with no cities gives an empty string.
                    merchantWorkerInfo.ServiceCity = string.Join(",", worker.WorkCitys.Select(row => row.CityName));
                    // Gender 1 maps to male, and any other value, including 0, maps to female.
                    merchantWorkerInfo.Sex = worker.Gender == (int)WorkerGenderEnum.MALE ? WorkerGenderEnum.MALE : WorkerGenderEnum.FEMALE;
                    merchantWorkerInfo.WorkAge = worker.WorkingAge;
                    // WorkerType 1 is an individual worker, and any other value is treated as a
                    // company.
                    if (worker.WorkerType == (int)WorkerTypeEnum.PERSON)
                    {
                        merchantWorkerInfo.WorkType = "个人";
                    }
                    else
                    {
                        merchantWorkerInfo.WorkType = "企业";
                    }
                    // A missing technical level is reported as 0.
                    merchantWorkerInfo.Level = worker.TechnicalProfessionalLevel.HasValue ? worker.TechnicalProfessionalLevel.Value : 0;

                    // Only the first non-deleted service is checked, so for a worker with several
                    // services, whichever comes first decides open or closed.
                    WorkerService workerService = worker.Services.FirstOrDefault(r => r.IsDeleted == false);
                    // A worker with no non-deleted service is reported as closed (1).
                    merchantWorkerInfo.IsClosed = workerService != null ? (workerService.IsClosed == false ? 0 : 1) : 1;
                    //is_work (是否接单 1接单 0未接单)
                    if (merchantWorkerInfo.IsClosed == 0)
                    {
                        // AcceptOrder mirrors IsClosed: "1" when open (IsClosed 0), otherwise "0",
                        // which includes workers with no service.
                        merchantWorkerInfo.AcceptOrder = "1";
                    }
                    else
                    {
                        merchantWorkerInfo.AcceptOrder = "0";
                    }

                    merchantWorkerListResponse.List.Add(merchantWorkerInfo);
                }

                res.Body = merchantWorkerListResponse;
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unknown);
            }
            res.Meta = meta;
            return res;
        }


        [HttpPost]
        /// <summary>
        /// 工人详细信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<BaseResponse<MerchantWorkerInfo>> MyWorkerInfo(Newtonsoft.Json.Linq.JObject obj)
        {
            BaseResponse<MerchantWorkerInfo> res = new BaseResponse<MerchantWorkerInfo>();

            // There is no null-body check. A null obj throws on the Token read and is reported as
            // Unknown.
            dynamic acceptform = obj;

            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)                //"Success"
            };

            try
            {
                string tokenStr = acceptform.Token.ToString();

                if (string.IsNullOrWhiteSpace(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.System_AccessTokenIsInvalid.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.System_AccessTokenIsInvalid);          //"AccessToken无效";
                    res.Meta = meta;
                    return res;
                }

                Helper helper = new Helper();
                IToken token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                // WorkerCode is read without a null-conditional, so a missing field throws and
                // yields Unknown. IsNullOrEmpty lets a code of only spaces through to the lookup.
                string _workerCode = acceptform.WorkerCode.ToString();
                if (string.IsNullOrEmpty(_workerCode))
                {
                    meta.ErrorCode = ErrorCode.Worker_Mobile_IsNotNull.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Worker_Mobile_IsNotNull);          //"47表单参数工人编号不能为空
                    res.Meta = meta;
                    return res;
                }

                MerchantWorkerInfo merchantWorkerInfo = new MerchantWorkerInfo();
                // Lookup is scoped by the merchant's UserId. No match returns success with an
                // empty worker body.
                var worker = this._merchant.GetWorkerById(token.UserId, _workerCode);
                if (worker == null)
                {
                    res.Body = merchantWorkerInfo;
                    res.Meta = meta;
                    return res;
                }

                // Fields shared with the list view are filled the same way. This view also adds
                // mobile, service types, certificates, tags, introduction, score and company
                // fields.
                merchantWorkerInfo.Id = worker.Id.ToString();
                var userPhoto = worker.Photos.FirstOrDefault(r => r.Type == PhotoTypeEnum.HEADIMG)?.Path;
                if (!string.IsNullOrWhiteSpace(userPhoto))
                {
                    merchantWorkerInfo.Photo = GlobalSettings.ImgBaseUrl + userPhoto;
                }
                merchantWorkerInfo.UserName = worker.Name ?? "";
                merchantWorkerInfo.ServiceCity = string.Join(",", worker.WorkCitys.Select(row => row.CityName));
                merchantWorkerInfo.Sex = worker.Gender == (int)WorkerGenderEnum.MALE ? WorkerGenderEnum.MALE : WorkerGenderEnum.FEMALE;
                merchantWorkerInfo.WorkAge = worker.WorkingAge;
                // A null phone becomes an empty string. ServiceTypes and Certs below both come
                // only from certificates with IsPassed true, one entry per certificate, so two
                // passed certificates of the same type give two ServiceTypes entries. A
                // certificate whose ServerTypeId is not positive takes its type's Id, and a null
                // path gives an empty Url.
                merchantWorkerInfo.Mobile = worker.Phone ?? "";

                // 服务工种
                merchantWorkerInfo.ServiceTypes = worker.WorkerCertificateList.Where(p => p.IsPassed == true).Select(r => new WokeType
                {
                    ID = r.ServerTypeId,
                    Name = r.TypeInfo.Name
                }).ToList();
                // 工人证书
                merchantWorkerInfo.Certs = worker.WorkerCertificateList.Where(p=> p.IsPassed==true).Select(r => new WorkerCert
                {
                    Name = r.CertName,
                    ServerType = r.TypeInfo.Name,
                    ServerTypeId = r.ServerTypeId > 0 ? r.ServerTypeId : r.TypeInfo.Id,
                    WorkType = r.TypeInfo.ParentId,
                    Url = r.Path == null ? "" : GlobalSettings.ImgBaseUrl + r.Path
                }).ToList();
                // 服务标签
                merchantWorkerInfo.Tags = worker.WorkerTags.Select(r => new MerchantWorkerTagItem
                {
                    Name = r.Name
                }).ToList();
                // Introduction and WorkerScore are copied as stored, without defaults for null.
                merchantWorkerInfo.Remark = worker.Introduction;
                merchantWorkerInfo.Score = worker.WorkerScore;
                // A personal worker gets WorkerCertType PERSON and no company fields. Any other
                // WorkerType value is treated as a company.
                if (worker.WorkerType == (int)WorkerTypeEnum.PERSON)
                {
                    merchantWorkerInfo.WorkType = "个人";
                    merchantWorkerInfo.WorkerCertType = (int)WorkerTypeEnum.PERSON;
                }
                else
                {
                    // CompanyName falls back to an empty string when no company is linked.
                    merchantWorkerInfo.WorkType = "企业";
                    // 公司名称
                    merchantWorkerInfo.CompanyName = worker.Company == null ? "" : worker.Company.Name;
                    merchantWorkerInfo.WorkerCertType = (int)WorkerTypeEnum.COMPANY;
                    // -1 marks a company worker with no linked company.
                    merchantWorkerInfo.CompanyId = worker.Company == null ? -1 : worker.Company.Id;
                }
                // A missing technical level is reported as 0, as in the list.
                merchantWorkerInfo.Level = worker.TechnicalProfessionalLevel.HasValue ? worker.TechnicalProfessionalLevel.Value : 0;

                WorkerService workerService = worker.Services.FirstOrDefault(r => r.IsDeleted == false);
                // Open/closed status and AcceptOrder follow the same first-non-deleted-service
                // rule as the list. No such service means closed and not accepting orders.
                merchantWorkerInfo.IsClosed = workerService != null ? (workerService.IsClosed == false ? 0 : 1) : 1;
                //is_work (是否接单 1接单 0未接单)
                if (merchantWorkerInfo.IsClosed == 0)
                {
                    merchantWorkerInfo.AcceptOrder = "1";
                }
                else
                {
                    merchantWorkerInfo.AcceptOrder = "0";
                }

                res.Body = merchantWorkerInfo;
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unknown);
            }
            res.Meta = meta;
            return res;
        }

        /// <summary>
        /// 商户/工人 服务列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<NewServiceInfo>> MerchantOrWorkerServiceList(Newtonsoft.Json.Linq.JObject obj)
        {
            BaseResponse<NewServiceInfo> res = new BaseResponse<NewServiceInfo>();

            // There is no null-body check. A null obj throws on the Token read and the catch
            // returns Unknown.
            dynamic acceptform = obj;

            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)                //"Success"
            };

            try
            {
                string tokenStr = acceptform.Token.ToString();

                if (string.IsNullOrWhiteSpace(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.System_AccessTokenIsInvalid.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.System_AccessTokenIsInvalid);          //"AccessToken无效";
                    res.Meta = meta;
                    return res;
                }

                Helper helper = new Helper();
                IToken token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                // The catalogue is not filtered by the token's user. The token only gates access,
                // and the requested Level decides which services are listed.
                NewServiceInfo serviceInfo = new NewServiceInfo();

                //服务等级值(高级，优质，合格)
                var workerlevell = (BusinessLevelEnum)acceptform.Level;

                // Only active (Status 1), open, non-deleted top-level services (ParentId 0)
                // offered at the requested level are listed, highest priority first.
                var services = await this._serviceServerQuery.FindAll(
                r => r.Status == 1
                && r.IsDeleted == false
                && r.IsClosed == false
                && r.ParentId == 0
                && r.Level.Contains(workerlevell))
                .OrderByDescending(u => u.Priority).ToListAsync();

                // Children are kept only when they match the same level and have a price other
                // than empty or "0.00". Parents left with no children are dropped. PriceType is 0
                // when the first category's first pay type is whole, else 1.
                serviceInfo.List = services.Select(row => new WorkerService()
                {
                    ID = row.Id,
                    Name = row.Name,
                    Url = row.IconPath == null ? "" : GlobalSettings.ImgBaseUrl + row.IconPath,
                    Status = row.Status,
                    Context = row.Context,
                    Isclosed = row.IsClosed,
                    Remark = row.Remark,
                    Price = row.ShowPrice?.ToAppDisplay(),
                    ParentId = row.ParentId,
                    ChildServiceList = row.ChildServices != null ? row.ChildServices.Where(p => p.ParentId == row.Id && p.Level.Contains(workerlevell)).OrderByDescending(u => u.Priority).Select(col => new MerchantWorkerService()
                    {
                        Name = col.Name,
                        Context = col.Context,
                        Info = col.Remark,
                        Price = col.ShowPrice?.ToAppDisplay()??"",
                        ID = col.Id,
                        PriceType = col.ServiceCategories?.FirstOrDefault()?.BusinessPayTypeInfos?.FirstOrDefault()?.IsWhole == true ? 0 : 1
                    })?.Where(p => p.Price != "" && p.Price != "0.00")?.ToList() : new List<MerchantWorkerService>()
                }).Where(r => r.ChildServiceList.Count > 0).ToList();

                // An exception anywhere, including a Level value that cannot be converted to
                // BusinessLevelEnum, leaves Body unset and reports Unknown.
                res.Body = serviceInfo;
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unknown);
            }
            res.Meta = meta;
            return res;
        }

        /// <summary>
        /// 商户添加工人
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> MerchantAddWorker()
        {
            //商户添加工人
            BaseResponse<object> res = new BaseResponse<object>();

            // meta starts as Success and is later handed to _merchant.MerchantAddWorker by ref.
            // The final code comes from that call, from the early-exit branches below, or from the
            // catch.
            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {
                // The multipart body is read into memory. The json_data form field carries the
                // worker fields and the file parts carry the photos.
                var provider = new MultipartFormDataMemoryStreamProvider();
                // Reading the multipart content fills FormData and FileContents on the provider. A
                // request that is not multipart fails here and ends in the catch as Unknown.
                await Request.Content.ReadAsMultipartAsync(provider);
                // A missing json_data field returns the Unknown code with a literal message
                // instead of the enum description.
                if (provider?.FormData["json_data"]==null)
                {
                    meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                    meta.ErrorMsg = "json_data数据是空的";
                    res.Meta = meta;
                    return res;
                }
                // json_data that is not a JSON object throws here and is reported as Unknown.
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(provider.FormData["json_data"]);

                

                // DeserializeObject returns null for the JSON text "null", and this branch turns
                // that case into Params_Error.
                if (obj == null)
                {
                    meta.ErrorCode = ErrorCode.Params_Error.GetHashCode().ToString();                       //"10"
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Params_Error);        //"参数错误"
                    res.Meta = meta;
                    return res;
                }

                dynamic acceptform = obj;

                // The uploaded file parts are kept apart from the form fields and passed on to the
                // callee unchanged.
                System.Collections.ObjectModel.Collection<HttpContent> files = provider.FileContents;

                // Only a null collection is rejected, so an empty file list passes to the callee.
                if (files == null)
                {
                    meta.ErrorCode = ErrorCode.Params_Error.GetHashCode().ToString();
                    meta.ErrorMsg = "没有上传照片";
                    res.Meta = meta;
                    return res;
                }
                // The callee reports its outcome through meta by ref. Meta stays Success unless it
                // changes it.
                _merchant.MerchantAddWorker(acceptform,ref meta, files);

                
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unknown);
            }

            // No body is returned, and the outcome is carried only by Meta.
            res.Meta = meta;
            return res;
        }

        /// <summary>
        /// 商户删减工人
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> DeleteMerchantWorker(Newtonsoft.Json.Linq.JObject obj)
        {
            BaseResponse<object> res = new BaseResponse<object>();

            // A null body is rejected before the try, with Params_Error rather than Unknown.
            if (obj == null)
            {
                res.Meta = new Meta
                {
                    ErrorCode = ErrorCode.Params_Error.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Params_Error)                //"参数错误"
                };
                return res;
            }

            // Everything after the null check, including reading fields from the body, is left to
            // _merchant.DeleteMerchantWorker.
            dynamic acceptform = obj;

            Meta meta = new Meta
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)                //"Success"
            };

            try
            {
                //商户删除工人
                _merchant.DeleteMerchantWorker(acceptform,ref meta);
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.Unknown.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unknown);
            }

            // As with adding a worker, no body is returned. The result is whatever meta holds
            // after the call or after the catch.
            res.Meta = meta;
            return res;
        }
    }
}
