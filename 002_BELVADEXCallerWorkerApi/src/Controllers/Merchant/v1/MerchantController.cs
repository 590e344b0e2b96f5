/*
 * Two POST actions for a merchant client. Each one reads a token from a JSON body and resolves it
 * to a user through Helper.VerifyToken, then loads that user's non-deleted merchant record through
 * repositories from the Ninject kernel. Index returns the merchant's details with its services,
 * user and picture collections. MySettlemet combines the merchant's services with the user's
 * latest account period to build a settlement summary. Every failure path returns a Meta carrying
 * an ErrorCode value and its description in place of throwing.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using Ninject;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Merchants;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    ///      <para>商家管理控制器</para>
    /// </summary>
    public partial class MerchantController : ApiController
    {
        /// <summary>
        ///     <para>获取商户详情</para>
        /// </summary>
        /// <param name="obj">
        ///     <para>accept form</para>
        /// </param>
        /// <returns>
        /// </returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantDetailResponse>> Index([FromBody]JObject obj)
        {
            // The response is returned with only Meta set whenever a check fails, so callers must
            // read Meta before Body.
            BaseResponse<MerchantDetailResponse> res = new BaseResponse<MerchantDetailResponse>();

            if (obj == null)
            {
                // A missing or unparsable body stops the request before any token handling. The
                // error code string is the enum member's hash code.
                res.Meta = new Meta
                {
                    ErrorCode = ErrorCode.NULL_PARAMENT.GetHashCode().ToString(),
                    ErrorMsg = ErrorCode.NULL_PARAMENT.GetDescriptionFromEnumValue()
                };

                return res;
            }

            // The body is read dynamically, so a missing Token property yields null instead of
            // throwing.
            dynamic acceptform = obj;
            // Meta starts as SUCCESS. Later steps overwrite it on failure, and the same instance
            // is passed by ref to VerifyToken.
            Meta meta = new Meta()
            {
                ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(),
                ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue()
            };

            try
            {
                string tokenStr = acceptform.Token?.ToString();

                // An empty token is rejected here without calling VerifyToken.
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.VERIFY_TOKEN_FAILED.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.VERIFY_TOKEN_FAILED.GetDescriptionFromEnumValue();
                    res.Meta = meta;

                    return res;
                }

                var token = new Helper().VerifyToken(tokenStr, ref meta);

                // A null token means verification failed, and meta already holds whatever
                // VerifyToken wrote into it.
                if (null == token)
                {
                    res.Meta = meta;

                    return res;
                }

                MerchantDetailResponse detail = new MerchantDetailResponse();

                // The Include calls load services, user and the four picture collections in the
                // same query so MerchantDetail can read them. Deleted merchants are skipped, and
                // the first match for the token's user is used.
                var merchant =
                    await
                        Ioc.Kernel.Get<IMerchantRepository>()
                            .All.Include(x => x.Services)
                            .Include(x => x.User)
                            .Include(x => x.BusinessLicensePictures)
                            .Include(x => x.FacadePictures)
                            .Include(x => x.InternalPictures)
                            .Include(x => x.ServicePictures)
                            .FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);

                detail.Info = new MerchantDetail(merchant);

                res.Body = detail;
            }
            catch (Exception ex)
            {
                // Any exception from the query or the mapping is logged. The result becomes FAILED
                // with Body left unset.
                LoggerHelper.Error(ex.Message, ex);

                meta.ErrorCode = ErrorCode.FAILED.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.FAILED.GetDescriptionFromEnumValue();
            }

            // This line is reached on success and after a caught exception; early returns set Meta
            // themselves.
            res.Meta = meta;

            return res;
        }

        /// <summary>
        ///     <para>获取商户账户信息</para>
        /// </summary>
        /// <param name="obj">
        ///     <para>accept form</para>
        /// </param>
        /// <returns>
        /// </returns>
        [HttpPost]
        public async Task<BaseResponse<MerchantSettlementResponse>> MySettlemet([FromBody]JObject obj)
        {
            BaseResponse<MerchantSettlementResponse> res = new BaseResponse<MerchantSettlementResponse>();

            if (obj == null)
            {
                res.Meta = new Meta
                {
                    ErrorCode = ErrorCode.NULL_PARAMENT.GetHashCode().ToString(),
                    ErrorMsg = ErrorCode.NULL_PARAMENT.GetDescriptionFromEnumValue()
                };

                return res;
            }

            dynamic acceptform = obj;
            Meta meta = new Meta()
            {
                ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(),
                ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue()
            };

            try
            {
                string tokenStr = acceptform.Token?.ToString();

                // Unlike Index, this action also rejects a token that is only whitespace.
                if (string.IsNullOrWhiteSpace(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.VERIFY_TOKEN_FAILED.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.VERIFY_TOKEN_FAILED.GetDescriptionFromEnumValue();
                    res.Meta = meta;

                    return res;
                }

                var token = new Helper().VerifyToken(tokenStr, ref meta);

                if (null == token)
                {
                    res.Meta = meta;

                    return res;
                }
                // The user is looked up by the token's UserId, and its UserId and UserType feed
                // the query and any new period below.
                User user = Ioc.Kernel.Get<IUserRepository>().First(w => w.UserId == token.UserId);

                var merchant =
                    await
                        Ioc.Kernel.Get<IMerchantRepository>()
                            .All.Include(x => x.Services)
                            .FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == user.UserId);

                // Without a merchant there are no services to total, so the request ends with
                // MERCHANTNOTFUND.
                if(merchant == null)
                {
                    meta.ErrorCode = ErrorCode.MERCHANTNOTFUND.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.MERCHANTNOTFUND.GetDescriptionFromEnumValue();
                    res.Meta = meta;

                    return res;
                }
                // The period with the latest SettlementTime among the user's non-deleted periods
                // supplies every balance in the response.
                var accountPeriod = await Ioc.Kernel.Get<IAccountPeriodRepository>().All.Where(a => a.UserId == user.UserId && !a.IsDelete).OrderByDescending(a => a.SettlementTime).FirstOrDefaultAsync();
                if (accountPeriod == null)
                {
                    // When the user has no period, one covering today until tomorrow, marked
                    // settled, is created and added to the repository. Its balances are whatever
                    // the new object holds by default.
                    accountPeriod = new AccountPeriod()
                    {
                        PeriodStartTime = DateTime.Today,
                        PeriodEndTime = DateTime.Today.AddDays(1),
                        IsSettled = true,
                        IsDelete = false,
                        UserId = user.UserId,
                        UserType = user.UserType,
                    };

                    Ioc.Kernel.Get<IAccountPeriodRepository>().Add(accountPeriod);
                }

                MerchantSettlementResponse sett = new MerchantSettlementResponse();
                sett.UserId = user.UserId.ToString();
                sett.CanWithdrawBalance = accountPeriod.CanWithdrawBalance.ToString("0.00");
                // The assurance owed is the sum of AssuranceAmount over all of the merchant's
                // services.
                decimal workerShouldPayAssurance = 0;
                // The freezing period starts at 7 days and only grows: it takes the largest
                // FreezingPeriodDays found in each service type's first configuration. With
                // configurations of 5 and 10 the result is 10; if every configuration has 3, it
                // stays 7.
                int freezingPeriodDays = 7;
                for (int i = 0; i < merchant.Services.Count; i++)
                {
                    workerShouldPayAssurance += merchant.Services[i].AssuranceAmount;
                    var wsc = merchant.Services[i].ServiceType.ServiceConfigurations.FirstOrDefault();
                    if (wsc != null && wsc.FreezingPeriodDays > freezingPeriodDays)
                    {
                        freezingPeriodDays = wsc.FreezingPeriodDays;
                    }
                }
                sett.FreezingPeriodDays = freezingPeriodDays.ToString();
                // Amounts are formatted to two decimals, so assurances of 100 and 50.5 give
                // "150.50".
                sett.Assurance = workerShouldPayAssurance.ToString("0.00");
                sett.AssuranceBalance = accountPeriod.AssuranceBalance.ToString("0.00");
                sett.LockedBalance = accountPeriod.LockedBalance.ToString("0.00");
                sett.SettlementBalance = accountPeriod.SettlementBalance.ToString("0.00");
                res.Body = sett;
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);

                meta.ErrorCode = ErrorCode.FAILED.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.FAILED.GetDescriptionFromEnumValue();
            }

            res.Meta = meta;

            return res;
        }
    }
}
