/*
 * Returns the signed-in user's account summary or account history to API callers, reporting the
 * outcome through the Meta passed by reference instead of by throwing. Every method first checks
 * the request token with Helper.VerifyToken, then loads the user from the repository resolved
 * through Ioc.Kernel, then reads that user's Account. Each of these steps can stop the call early:
 * the method writes an error code and message into meta and returns null. On success the response
 * is built first and meta is set to SUCCESS just before returning, so callers should read meta to
 * tell a failure from a result.
 */
using System;
using System.Linq;
using BELVADEX.Caller.Data;
using BELVADEX.Caller.Framework.Log;
using BELVADEX.Caller.Framework.Utils;
using Ninject;
using DomainModel.Repository;
using System.Web;
using BELVADEX.Caller.WorkerApi.Models.Common;
using DomainModel.Aggregate;
using DomainModel.Enum;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;


namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    public class AccountService
    {

        /// <summary>
        /// Returns the account wrapped in an mAccount, or null when the token fails verification or
        /// the user has no account.
        /// </summary>
        public AccountInfoResponse GetAccountInfo(dynamic acceptform, ref WebApiCommon.Meta meta)
        {
             //验证token
            IToken findToken = (new Helper().VerifyToken(acceptform.Token.ToString(), ref meta));
            // A null token means verification failed, so meta is set to the token error, replacing
            // anything VerifyToken wrote to it.
            if (findToken == null)
            {
                meta.ErrorCode = ErrorCode.ZJCX_TOKE_YQ.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ZJCX_TOKE_YQ.GetDescriptionFromEnumValue();
                return null;
            }

            // The user is matched on the UserId held by the verified token.
            var user = Ioc.Kernel.Get<IUserRepository>().First(x => x.UserId == findToken.UserId);//查询登陆人信息
            var findAccount = user.Account;//查询账户信息
            // A user with no linked account gets ZH_ZJLSB rather than an empty response.
            if (findAccount == null)
            {
                meta.ErrorCode = ErrorCode.ZH_ZJLSB.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ZH_ZJLSB.GetDescriptionFromEnumValue();
                return null;
            }
            var reuslt = new AccountInfoResponse();
            reuslt.AccountInfo = new mAccount(findAccount);
            meta.ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue();
            return reuslt;
        }

        /// <summary>
        /// Returns every detail entry of the account, newest first, behind the same token and
        /// account checks as GetAccountInfo.
        /// </summary>
        public AccountDetailResponse GetAccountDetails(dynamic acceptform, ref WebApiCommon.Meta meta)
        {
            //验证token
            IToken findToken = (new Helper().VerifyToken(acceptform.Token.ToString(), ref meta));
            if (findToken == null)
            {
                meta.ErrorCode = ErrorCode.ZJCX_TOKE_YQ.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ZJCX_TOKE_YQ.GetDescriptionFromEnumValue();
                return null;
            }
            var user = Ioc.Kernel.Get<IUserRepository>().First(x => x.UserId == findToken.UserId);//查询用户信息
            var findAccount = user.Account;//查询账户信息
            if (findAccount == null)
            {
                meta.ErrorCode = ErrorCode.ZH_ZJLSB.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ZH_ZJLSB.GetDescriptionFromEnumValue();
                return null;
            }

            // Entries are sorted by Time in descending order, so the most recent entry comes first
            // in AccountDetailList.
            var findAccountDetails = findAccount.AccountDetails.OrderByDescending(o => o.Time).ToList();

            var result = new AccountDetailResponse();
            foreach (var a in findAccountDetails)
            {
                result.AccountDetailList.Add(new mAccountDetail(a));
            }

            meta.ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue();
            return result;
        }

        /// <summary>
        /// Same as GetAccountDetails, but keeps only the entries whose Time falls in the requested
        /// year and month.
        /// </summary>
        public AccountDetailResponse GetAccountDetailsByMonth(dynamic acceptform, ref WebApiCommon.Meta meta)
        {
            //验证token
            IToken findToken = (new Helper().VerifyToken(acceptform.Token.ToString(), ref meta));
            if (findToken == null)
            {
                meta.ErrorCode = ErrorCode.ZJCX_TOKE_YQ.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ZJCX_TOKE_YQ.GetDescriptionFromEnumValue();
                return null;
            }
            var user = Ioc.Kernel.Get<IUserRepository>().First(x => x.UserId == findToken.UserId);//查询用户信息
            var findAccount = user.Account;//查询账户信息
            if (findAccount == null)
            {
                meta.ErrorCode = ErrorCode.ZH_ZJLSB.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.ZH_ZJLSB.GetDescriptionFromEnumValue();
                return null;
            }

            // Year and Month are checked only after the token and account checks pass, so those
            // errors come first; if either is missing, meta gets SZBNKK.
            if (acceptform.Year == null || acceptform.Month == null) {
                meta.ErrorCode = ErrorCode.SZBNKK.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.SZBNKK.GetDescriptionFromEnumValue();
                return null;
            } else {

                // Convert.ToInt32 accepts numbers or numeric strings, so Month "3" becomes 3; text
                // that is not a number throws instead of setting meta.
                int year = Convert.ToInt32(acceptform.Year);
                int month = Convert.ToInt32(acceptform.Month);
                // Both parts must match: an entry from month 3 of a different year is left out.
                var findAccountDetails = findAccount.AccountDetails.Where(a => a.Time.Year == year && a.Time.Month == month).OrderByDescending(o => o.Time).ToList();

                var result = new AccountDetailResponse();
                foreach (var a in findAccountDetails)
                {
                    result.AccountDetailList.Add(new mAccountDetail(a));
                }

                // SUCCESS is reported even when no entries match, in which case the list is empty.
                meta.ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue();
                return result;
            }
        }


 
    }
}
