/*
 * Serves the merchant app's HTTP POST endpoints for login, captcha, password reset, logout,
 * push-device binding, withdrawal account lookups, withdrawal requests and a phone-number lookup,
 * plus two registration actions marked obsolete. Most actions follow one shape: reject a null
 * body, read fields from the JObject as dynamic, check the required ones, verify the token through
 * Helper, load the merchant through repositories resolved from the Ninject kernel, and report the
 * outcome in a Meta. That Meta starts as SUCCESS and is passed by ref into helpers that overwrite
 * it on failure. In those actions a try/catch logs any exception and turns it into UNKNOWN, so the
 * caller gets a Meta rather than an HTTP error. Both withdrawal endpoints pass a ten-second
 * in-process cache check first, then go through RedisHelper into WithdrawApplyWithRedisLock, which
 * checks the balance and writes the withdrawal record inside a unit-of-work transaction.
 */
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DomainModel.Common;
using DomainModel.Enum;
using Ninject;
using Ninject.Parameters;
using BELVADEX.Caller.WorkerApi.Models.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common;
using BELVADEX.Caller.WorkerApi.Common.Enum;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Framework.Merchant;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Recharges;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.WorkerApi.Models.UploadImg;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Contract;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.WorkerApi.Models.LockedFunArgs;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 用户模块
    /// </summary>
    public class MerchantInfoController : ApiController
    {
        /// <summary>
        /// Key format for the duplicate-submission guard, built from the user id and then the
        /// amount. For example, user 42 asking for 100 gives "CACHE_KEY_WORKER_WITHDRAW.42.100".
        /// Both withdrawal actions use this string for the in-process cache entry and again as the
        /// key passed to RedisHelper.OverlappingWork. A different amount from the same user
        /// therefore builds a different key and is not caught by the guard.
        /// </summary>
        private const string CACHE_KEY_WORKER_WITHDRAW = "CACHE_KEY_WORKER_WITHDRAW.{0}.{1}";
        private const string REDIS_KEY_LOCK_WITHDRAW = "REDIS_KEY_LOCK_WITHDRAW:{0}";

        /// <summary>
        /// Ten seconds. It is both the lifetime of the duplicate-submission cache entry and the
        /// expiry passed with the Redis-guarded withdrawal call, so changing it widens or narrows
        /// both windows together.
        /// </summary>
        private readonly TimeSpan expired = new TimeSpan(0, 0, 10);

        /// <summary>
        /// The field is static, while Web API builds a new controller for each request. One
        /// MerchantInfo instance is therefore shared by every request, and Login, ResetPwd,
        /// LoginOut and AddMerchant all call into it.
        /// </summary>
        private static readonly MerchantInfo _merchantInfo = new MerchantInfo();

        #region 用户接口

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="obj">{"LoginName":"...","Password":"..."}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<TokenResponse> Login(JObject obj)
        {
            BaseResponse<TokenResponse> result = new BaseResponse<TokenResponse>();
            // A missing JSON body arrives as null. Returning early here reports NOT_EMPTY_REQUEST
            // before any member of the dynamic form is touched.
            if (obj == null)
            {
                // ErrorCode values go out as the text of the enum's numeric value, taken through
                // GetHashCode. The message is the enum's description.
                result.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return result;
            }
            dynamic acceptform = obj;
            // Meta starts as SUCCESS. Each later step either overwrites its fields with an error
            // or leaves them, so a request that passes every check, and whose helper changes
            // nothing, reports success.
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                // On a dynamic JObject a missing property yields null. The null-conditional
                // ToString keeps that null, and IsNullOrEmpty below treats it the same as an empty
                // string.
                string loginName = acceptform.LoginName?.ToString();
                string password = acceptform.Password?.ToString();
                string deviceId = acceptform.DeviceId?.ToString();
                // LoginName is checked before Password, so only the first missing field is named
                // in the error text.
                if (string.IsNullOrEmpty(loginName))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "LoginName");
                    result.Meta = meta;
                    return result;
                }

                if (string.IsNullOrEmpty(password))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "Password");
                    result.Meta = meta;
                    return result;
                }
                // Credential checking and token creation happen in MerchantInfo.Login, which gets
                // the whole dynamic form and reports failures by rewriting meta. Its TokenResponse
                // becomes the body exactly as returned.
                result.Body = _merchantInfo.Login(acceptform, ref meta);
            }
            catch (Exception ex)
            {
                // Exceptions, including runtime binder errors from the dynamic form, are logged
                // and reported as UNKNOWN. Body stays unset when the Login call threw, because its
                // assignment never completed.
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            result.Meta = meta;
            return result;
        }

        /// <summary>
        /// 登录时发验证码
        /// </summary>
        /// <param name="obj">{"Phone":"...","Type":"verification“} 其中Type: login登录 verification验证</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<Object> SendCaptcha(JObject obj)
        {
            BaseResponse<Object> result = new BaseResponse<Object>();
            if (obj == null)
            {
                result.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return result;
            }

            // agent stays empty when the user agent cannot be read, which keeps the Contains
            // checks below from throwing.
            var agent = "";
            try
            {
                // Reading a missing User-Agent header, or reaching a null HttpContext.Current,
                // throws here. The empty catch swallows that and leaves agent empty.
                agent = System.Web.HttpContext.Current.Request.UserAgent.ToString();
            }
            catch (Exception)
            {

            }

            // Requests from Java HTTP clients are only written to the monitor log. The method then
            // carries on and sends the captcha exactly as for any other caller.
            if (agent.Contains("Apache-HttpClient") || agent.Contains("java") || agent.Contains("Java")) //java客户端来的请求
            {
                WebApiCommon.LoggerHelper.Monitor("UserAgent.Contains(Apache - HttpClient java ) return null");
                WebApiCommon.LoggerHelper.Monitor(agent);
            }

            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                // Phone is checked before Type, so a request missing both reports only Phone.
                string Phone = acceptform.Phone?.ToString();
                string Type = acceptform.Type?.ToString();
                if (string.IsNullOrEmpty(Phone))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "Phone");
                    result.Meta = meta;
                    return result;
                }

                if (string.IsNullOrEmpty(Type))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "Type");
                    result.Meta = meta;
                    return result;
                }
                // Helper.SendCaptcha receives the whole form and the Merchant user type, and
                // writes its result into meta. Beyond being non-empty, the Type value is not
                // checked here; it reaches the helper inside the form.
                new Helper().SendCaptcha(acceptform, ref meta, UserTypeEnum.Merchant);
            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            result.Meta = meta;
            return result;
        }

        /// <summary>
        /// 重置密码验证
        /// </summary>
        /// <param name="obj">{"PhoneNumber":"...","Captcha":"..."}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<Object> CheckResetPwd(JObject obj)
        {
            BaseResponse<Object> result = new BaseResponse<Object>();
            if (obj == null)
            {
                result.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return result;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                // Field names here are PhoneNumber and Captcha, while SendCaptcha and ResetPwd
                // read Phone.
                string phoneNumber = acceptform.PhoneNumber?.ToString();
                string captcha = acceptform.Captcha?.ToString();
                if (string.IsNullOrEmpty(phoneNumber))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空。", "PhoneNumber");
                    result.Meta = meta;
                    return result;
                }

                if (string.IsNullOrEmpty(captcha))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空。", "Captcha");
                    result.Meta = meta;
                    return result;
                }

                var helper = new Helper();
                // The captcha is looked up under a composite key: the CaptchaType name
                // ("ResetPwd") followed directly by the phone number. A code matches only if it
                // was stored under that same key. The result shows up only in meta; the body stays
                // null.
                helper.CheckCaptcha(CaptchaType.ResetPwd.ToString() + phoneNumber, captcha, ref meta);

            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            result.Meta = meta;
            return result;
        }

        /// <summary>
        ///  重置密码
        /// </summary>
        /// <param name="obj">{"Phone", "Password", "Captcha", "DeviceId"}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<TokenResponse> ResetPwd(JObject obj)
        {
            BaseResponse<TokenResponse> result = new BaseResponse<TokenResponse>();
            if (obj == null)
            {
                result.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return result;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                string phone = acceptform.Phone?.ToString();
                string password = acceptform.Password?.ToString();
                string captcha = acceptform.Captcha?.ToString();
                // DeviceId is required in this action, whereas Login reads it without checking it.
                string deviceId = acceptform.DeviceId?.ToString();

                if (string.IsNullOrEmpty(phone))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "Phone");
                    result.Meta = meta;
                    return result;
                }

                if (string.IsNullOrEmpty(password))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "Password");
                    result.Meta = meta;
                    return result;
                }

                if (string.IsNullOrEmpty(captcha))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "Captcha");
                    result.Meta = meta;
                    return result;
                }

                // The four checks run in order Phone, Password, Captcha, DeviceId, and the first
                // empty one ends the request.
                if (string.IsNullOrEmpty(deviceId))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("参数{0}不能为空", "DeviceId");
                    result.Meta = meta;
                    return result;
                }

                TokenResponse response = new TokenResponse();
                // MerchantInfo.ResetPwd receives the whole form, captcha included, and returns a
                // token string. That string is placed in the body whether or not the call wrote an
                // error into meta, so clients must read Meta before trusting Body.
                response.Token = _merchantInfo.ResetPwd(acceptform, ref meta);
                result.Body = response;
            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            result.Meta = meta;
            return result;
        }

        /// <summary>
        /// 退出App
        /// </summary>
        /// <param name="obj">{"Token":"..."}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<Object> LoginOut(JObject obj)
        {
            BaseResponse<Object> result = new BaseResponse<Object>();
            if (obj == null)
            {
                result.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return result;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                string tokenStr = acceptform.Token?.ToString();
                // Only the token's presence is checked here. An empty token gets the generic
                // NOT_EMPTY_REQUEST description rather than a field-specific message.
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST);
                    result.Meta = meta;
                    return result;
                }
                // Token invalidation is left to MerchantInfo.LoginOut, which reads the token from
                // the form and reports through meta.
                _merchantInfo.LoginOut(acceptform, ref meta);
            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            result.Meta = meta;
            return result;
        }

        /// <summary>
        /// 绑定设备Id
        /// </summary>
        /// <param name="obj">{"PushDeviceId":"ID","DeviceType":"设备类型，0：安卓；3：IOS"}</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<Object>> UpdatePushDeviceID(JObject obj)
        {
            var res = new BaseResponse<Object>();
            if (obj == null)
            {
                res.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return res;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {

                string tokenStr = acceptform.Token?.ToString();
                string pushDeviceId = acceptform.PushDeviceId?.ToString();
                string _deviceType = acceptform.DeviceType?.ToString();
                // A missing token is reported as NOT_FOUND_VERIFYCODE, the same code every
                // token-protected action below uses for this case.
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_VERIFYCODE.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_VERIFYCODE);
                    res.Meta = meta;
                    return res;
                }

                var helper = new Helper();
                // VerifyToken returns null on failure and has already written the reason into
                // meta, so the caller only forwards meta.
                var token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                var deviceType = 0;
                // Only parseability is checked here. For example, "3" gives device type 3, while
                // an empty value or text such as "ios" is rejected with the 0-or-3 hint.
                if (string.IsNullOrEmpty(_deviceType) || !int.TryParse(_deviceType, out deviceType))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0},必须为0或者3。0：安卓;3：IOS", "DeviceType");
                    res.Meta = meta;
                    return res;
                }

                // Include loads the merchant's User in the same query, and merchants flagged
                // IsDelete are skipped. The lookup is by the merchant's own UserId column, matched
                // to the token's user.
                var entity = await Ioc.Kernel.Get<IMerchantRepository>().All
                    .Include(x => x.User)
                    .FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);

                if (entity == null)
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_USER.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_USER);
                    res.Meta = meta;
                    return res;
                }

                // PushDeviceId is stored as received, so a request that omits it stores null.
                entity.User.MobileDevice.PushDeviceId = pushDeviceId;
                entity.User.MobileDevice.DeviceType = (DeviceTypeEnum)deviceType;
                // The device changes are made through the merchant's User, and the merchant entity
                // is persisted through MerchantProcessor.Edit.
                Ioc.Kernel.Get<MerchantProcessor>().Edit(entity);
            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            res.Meta = meta;
            return res;
        }

        #endregion

        /// <summary>
        /// 获取提现的账户信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<UserAccountInfoList>> GetUserAccountInfoList(JObject obj)
        {
            var res = new BaseResponse<UserAccountInfoList>();
            if (obj == null)
            {
                res.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return res;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                string tokenStr = acceptform.Token?.ToString();
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_VERIFYCODE.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_VERIFYCODE);
                    res.Meta = meta;
                    return res;
                }

                var helper = new Helper();
                var token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }


                // Filters on the related User's id and takes the first non-deleted merchant that
                // matches.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Where(o => o.User.UserId == token.UserId && !o.IsDelete)
                    .FirstOrDefaultAsync();

                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_USER.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_USER);
                    res.Meta = meta;
                    return res;
                }

                // The list holds exactly one entry: the merchant's bank of deposit and bank
                // account, labelled with the fixed text for a bank card. Bank fields that are null
                // are passed through as null.
                var account = new UserAccountInfoList();
                account.List.Add(
                    new UserAccountInfoResponse()
                    {
                        BankName = merchant.BankOfDeposit,
                        UserAccount = merchant.BankAccount,
                        UserAccountType = "银行卡"
                    });
                res.Body = account;

            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            res.Meta = meta;
            return res;
        }


        /// <summary>
        /// 获取提现的支付宝账户信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<UserAlipayAccount>> GetUserAliPayAccount(JObject obj)
        {
            var res = new BaseResponse<UserAlipayAccount>();
            if (obj == null)
            {
                res.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return res;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                string tokenStr = acceptform.Token?.ToString();
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_VERIFYCODE.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_VERIFYCODE);
                    res.Meta = meta;
                    return res;
                }

                var helper = new Helper();
                var token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }


                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Where(o => o.User.UserId == token.UserId && !o.IsDelete)
                    .FirstOrDefaultAsync();

                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_USER.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_USER);
                    res.Meta = meta;
                    return res;
                }


                var userAlipayAccount = new UserAlipayAccount();
                // A missing Alipay account becomes an empty string. A missing real name falls back
                // to the merchant's LegalName, so the name has a value whenever LegalName is set.
                userAlipayAccount.aliPayAccount = merchant.aliPayAccount == null ? "" : merchant.aliPayAccount;
                userAlipayAccount.aliPayRealname = merchant.aliPayRealname == null ? merchant.LegalName : merchant.aliPayRealname;
                // Both values go to the monitor log on every successful lookup.
                WebApiCommon.LoggerHelper.Monitor("MerchGetUserAliPayAccount ：" + userAlipayAccount.aliPayAccount + "," + userAlipayAccount.aliPayRealname);
                res.Body = userAlipayAccount;


            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            res.Meta = meta;
            return res;
        }


        /// <summary>
        /// 商户账户提现
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> WithdrawApply(JObject obj)
        {
            var res = new BaseResponse<object>();
            if (obj == null)
            {
                res.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return res;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                string tokenStr = acceptform.Token?.ToString();
                // WithdrawAmount is read as text and parsed as an integer below; no decimal
                // parsing is attempted.
                string _withdrawAmount = acceptform.WithdrawAmount?.ToString();
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_VERIFYCODE.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_VERIFYCODE);
                    res.Meta = meta;
                    return res;
                }

                var helper = new Helper();
                var token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                //验证通过
                var amount = 0;
                // int.TryParse accepts only whole numbers. "100" gives 100, while "100.5" or "abc"
                // is rejected here. "0" and "-5" parse, and are then rejected by the
                // positive-amount check in WithdrawApplyWithRedisLock.
                if (string.IsNullOrEmpty(_withdrawAmount) || !int.TryParse(_withdrawAmount, out amount))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = "只能提整数金额。";
                    res.Meta = meta;
                    return res;
                }

                // An int cast to decimal has no fractional digits, so the key below formats the
                // amount as "100", not "100.00".
                var withdrawAmount = (decimal)amount;
                //防止用户连续点击两次
                var key = string.Format(CACHE_KEY_WORKER_WITHDRAW, token.UserId, withdrawAmount);

                //这里存一下缓存. 10秒内拒绝提交提现请求.
                var cache = CacheHelper.GetCache(key);
                // The check and the set are two separate calls on the in-process cache. The first
                // request in the ten-second window stores its body and proceeds; a later one with
                // the same user and amount is refused with REFUSE_FOR_EXCEED_WITHDRAW. Nothing
                // here removes the entry after the withdrawal, so the same amount is refused until
                // it expires.
                if (null == cache)
                    CacheHelper.SetCache(key, obj, expired);
                else
                {
                    meta.ErrorCode = ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW);
                    res.Meta = meta;
                    return res;
                }

                // autoAlipay false selects the bank-card path inside WithdrawApplyWithRedisLock,
                // and the Alipay fields stay unset.
                var lockFunArgs = new RedisLockArgsOfWithdrawApply { userId = token.UserId, withdrawAmount = withdrawAmount, autoAlipay = false };

                // The same composite key string goes to OverlappingWork along with the ten-second
                // expiry, the worker method and its arguments. The Meta returned from there
                // replaces the local one and becomes the response.
                meta = RedisHelper.OverlappingWork<RedisLockArgsOfWithdrawApply, Meta>(string.Format(CACHE_KEY_WORKER_WITHDRAW, token.UserId, withdrawAmount), expired, WithdrawApplyWithRedisLock, lockFunArgs);

                // A null result is reported as REFUSE_FOR_EXCEED_WITHDRAW, the same answer the
                // cache guard gives, so a client sees one refusal code for both cases.
                if (meta == null)
                {
                    meta = new Meta();
                    meta.ErrorCode = ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW);
                    res.Meta = meta;
                    return res;
                }

            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            res.Meta = meta;
            return res;
        }

        /// <summary>
        /// 商户账户支付宝提现
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> WithdrawApplyByAliPay(JObject obj)
        {
            var res = new BaseResponse<object>();
            if (obj == null)
            {
                res.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return res;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                // These fields use the camel-case names aliPayAccount and aliPayRealname, unlike
                // the Pascal-case names elsewhere in the form. Both must be non-empty, and they
                // are checked before the token.
                string aliPayAccount = acceptform.aliPayAccount?.ToString();
                string aliPayRealname = acceptform.aliPayRealname?.ToString();
                // The account and the name are written to the monitor log before any validation,
                // so requests that are later rejected are logged too.
                WebApiCommon.LoggerHelper.Monitor("MerchWithdrawApplyByAliPay ：" + aliPayAccount + "," + aliPayRealname);
                if (string.IsNullOrEmpty(aliPayAccount) || string.IsNullOrEmpty(aliPayRealname))
                {
                    meta.ErrorCode = ErrorCode.USERALIPAY_NOT_REGISTER.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.USERALIPAY_NOT_REGISTER);
                    res.Meta = meta;
                    return res;
                }


                string tokenStr = acceptform.Token?.ToString();
                string _withdrawAmount = acceptform.WithdrawAmount?.ToString();
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_VERIFYCODE.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_VERIFYCODE);
                    res.Meta = meta;
                    return res;
                }

                var helper = new Helper();
                var token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta;
                    return res;
                }

                //验证通过
                var amount = 0;
                // Same whole-number rule as WithdrawApply: "200" passes, "200.00" is rejected.
                if (string.IsNullOrEmpty(_withdrawAmount) || !int.TryParse(_withdrawAmount, out amount))
                {
                    meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                    meta.ErrorMsg = "只能提整数金额。";
                    res.Meta = meta;
                    return res;
                }

                var withdrawAmount = (decimal)amount;
                //防止用户连续点击两次
                var key = string.Format(CACHE_KEY_WORKER_WITHDRAW, token.UserId, withdrawAmount);

                //这里存一下缓存. 10秒内拒绝提交提现请求.
                var cache = CacheHelper.GetCache(key);
                // The same user-and-amount key as WithdrawApply is used here. A bank-card request
                // and an Alipay request for the same amount within ten seconds therefore block
                // each other.
                if (null == cache)
                    CacheHelper.SetCache(key, obj, expired);
                else
                {
                    meta.ErrorCode = ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW);
                    res.Meta = meta;
                    return res;
                }

                // autoAlipay true makes WithdrawApplyWithRedisLock save these Alipay details on
                // the merchant and mark the withdrawal's payout type as Alipay.
                var lockFunArgs = new RedisLockArgsOfWithdrawApply
                {
                    userId = token.UserId,
                    withdrawAmount = withdrawAmount,
                    autoAlipay = true,
                    aliPayAccount = aliPayAccount,
                    aliPayRealname = aliPayRealname
                };

                meta = RedisHelper.OverlappingWork<RedisLockArgsOfWithdrawApply, Meta>(string.Format(CACHE_KEY_WORKER_WITHDRAW, token.UserId, withdrawAmount), expired, WithdrawApplyWithRedisLock, lockFunArgs);

                if (meta == null)
                {
                    meta = new Meta();
                    meta.ErrorCode = ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.REFUSE_FOR_EXCEED_WITHDRAW);
                    res.Meta = meta;
                    return res;
                }

            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            res.Meta = meta;
            return res;
        }

        /// <summary>
        /// Runs one withdrawal for args.userId. It validates the amount, loads the merchant and its
        /// latest account period, and optionally stores the Alipay details. It then creates an
        /// AccountWithdrawals record at the first step of the withdrawal audit template and settles
        /// it, all inside one unit-of-work transaction. Inside the transaction block, failures come
        /// back as a Meta; exceptions from the lookups before it leave the method.
        /// </summary>
        private Meta WithdrawApplyWithRedisLock(RedisLockArgsOfWithdrawApply args)
        {
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            // Guards against zero and negative amounts that int.TryParse accepted, such as "-5".
            if (args.withdrawAmount <= 0)
            {
                meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                meta.ErrorMsg = "提现金额必须大于0。";
                return meta;
            }

            var merchant = Ioc.Kernel.Get<DomainModel.Repository.IMerchantRepository>()
                .All
                .Include(x => x.User)
                .FirstOrDefault(x => !x.IsDelete
                                     && x.UserId == args.userId);

            if (merchant == null)
            {
                meta.ErrorCode = ErrorCode.NOT_FOUND_USER.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_USER);
                return meta;
            }

            // A bound bank account is required on both paths, Alipay included, because the record
            // below copies BankAccount and BankOfDeposit in every case.
            if (string.IsNullOrEmpty(merchant.BankAccount))
            {
                meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                meta.ErrorMsg = "绑定账号不存在";
                return meta;
            }

            //取得该商户最新账户
            var entity = Ioc.Kernel.Get<IAccountPeriodRepository>().All.OrderByDescending(x => x.Id).FirstOrDefault(x => x.UserId == args.userId && !x.IsDelete);
            if (entity == null || entity.CanWithdrawBalance < args.withdrawAmount)
            {
                meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                meta.ErrorMsg = "可提现余额不足，不能申请提现";
                return meta;
            }

            //用支付宝提现.
            if (args.autoAlipay)
            {
                // The Alipay details are saved on the merchant through its own repository before
                // the transaction starts. They therefore stay stored even when the withdrawal
                // below is refused or rolled back.
                merchant.aliPayRealname = args.aliPayRealname;
                merchant.aliPayAccount = args.aliPayAccount;
                Ioc.Kernel.Get<IMerchantRepository>().Save(merchant);
            }

            //启事务开始事务
            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            using (var trans = unitOfWork.BeginTransaction())
            {
                // A ConstructorArgument with inheritance on hands this same unitOfWork to the
                // audit-step repository, the withdrawals processor and the withdrawals repository,
                // and to their own dependencies. Their reads and writes thus run on the
                // transaction begun above.
                var uowParam = new ConstructorArgument("unitOfWork", unitOfWork, true);
                var auditStepRep = Ioc.Kernel.Get<IAuditStepRepository>(uowParam);
                //创建记录
                var service = Ioc.Kernel.Get<IAccountWithdrawalsProcessor>(uowParam);
                var rep = Ioc.Kernel.Get<IAccountWithdrawalsRepository>(uowParam);
                try
                {
                    var entityWithDrawals = new AccountWithdrawals();
                    entityWithDrawals.ApplyUser = merchant.User;
                    entityWithDrawals.ApplyAmount = args.withdrawAmount;
                    entityWithDrawals.ApplyTime = DateTime.Now;
                    // Each new request starts with status Doing and payout type Bankcard. The
                    // Alipay branch then overrides the type and copies in the account and name.
                    entityWithDrawals.ApplyStatus = ApplyStatusEnum.Doing;
                    entityWithDrawals.UserGetMoneyType = UserGetMoneyTypeEnum.Bankcard;
                    if (args.autoAlipay)   //支付宝提现
                    {
                        entityWithDrawals.UserGetMoneyType = UserGetMoneyTypeEnum.Alipay;
                        entityWithDrawals.aliPayAccount = args.aliPayAccount;
                        entityWithDrawals.aliPayRealname = args.aliPayRealname;
                    }

                    var auditStep = new AuditStep();
                    // The starting step is the one numbered 1 in the WithdrawAccount audit
                    // template. If it is not configured, the method returns an error without
                    // committing.
                    auditStep = auditStepRep.All.FirstOrDefault(a => a.AuditTemplateId == AuditTemplateEnum.WithdrawAccount && a.No == 1);

                    if (auditStep == null)
                    {
                        meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                        meta.ErrorMsg = "提现审核不存在";
                        return meta;
                    }

                    // The audit flow starts at that step and records the template it belongs to.
                    entityWithDrawals.AuditFlow = new AuditFlow() { AuditStepNow = auditStep, AuditTemplate = auditStep.AuditTemplateId };
                    entityWithDrawals.Bankcard = merchant.BankAccount;
                    entityWithDrawals.BankName = merchant.BankOfDeposit;
                    entityWithDrawals.IsDelete = false;
                    entityWithDrawals.UserId = args.userId;
                    // The bill number comes from the withdrawals processor for this user. The
                    // record is then added and settled on the shared unit of work, so the commit
                    // or rollback below decides whether both are kept.
                    entityWithDrawals.WithdrawalCode = service.CreateBillNumber(args.userId);
                    entityWithDrawals.UserType = UserType.Merchant;
                    entityWithDrawals.WithdrawalsType = UserAccountTypeEnum.Cash;
                    rep.Add(entityWithDrawals);
                    var result = service.SettleWithdrawalsRecord(entityWithDrawals);//申请进行
                    // Commits only when settlement reports IsSuccess. Otherwise it rolls back and
                    // appends the processor's message to the error text.
                    if (result.IsSuccess)
                        trans.Commit();
                    else
                    {
                        trans.RollBack();
                        meta.ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString();
                        meta.ErrorMsg = "事务处理失败" + result.Message;
                        return meta;
                    }
                }
                catch (Exception)
                {
                    // Any exception while building, adding or settling the record rolls back the
                    // transaction and reports SYSTEM_ERROR. The exception itself is not logged
                    // here.
                    trans.RollBack();
                    meta.ErrorCode = ErrorCode.SYSTEM_ERROR.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SYSTEM_ERROR);
                    return meta;
                }
            }
            // Reached only after a commit, and returns the SUCCESS meta set at the start.
            return meta;
        }

        /// <summary>
        /// 获取手机充值号码
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<MerchantRechargeListResponse> GetMerchantRechargeList(JObject obj)
        {
            var res = new BaseResponse<MerchantRechargeListResponse>();
            if (obj == null)
            {
                res.Meta = new Meta { ErrorCode = ErrorCode.NOT_EMPTY_REQUEST.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_EMPTY_REQUEST) };
                return res;
            }
            dynamic acceptform = obj;
            var meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS) };
            try
            {
                string tokenStr = acceptform.Token?.ToString();
                if (string.IsNullOrEmpty(tokenStr))
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_VERIFYCODE.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_VERIFYCODE);
                    res.Meta = meta;
                    return res;
                }

                var helper = new Helper();
                var token = helper.VerifyToken(tokenStr, ref meta);
                if (token == null)
                {
                    res.Meta = meta; return res;
                }
                // Looks up the user by the token's UserId. A null result is reported as
                // NOT_FOUND_VERIFYCODE, not NOT_FOUND_USER.
                var user = Ioc.Kernel.Get<IUserRepository>().First(x => x.UserId == token.UserId);
                if (user == null)
                {
                    meta.ErrorCode = ErrorCode.NOT_FOUND_VERIFYCODE.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NOT_FOUND_VERIFYCODE);
                    res.Meta = meta;
                    return res;
                }
                var dic = new MerchantRechargeListResponse();
                // The phone number offered for recharge is the user's LoginName.
                dic.PhoneNumber = user.LoginName;
                res.Body = dic;
            }
            catch (Exception ex)
            {
                WebApiCommon.LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UNKNOWN);
            }
            res.Meta = meta;
            return res;
        }

        /// <summary>
        /// 检查商户基础信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        [Obsolete("App 不用注册商户，由后台帮忙注册")]
        public BaseResponse<Object> CheckRegInfo(JObject obj)
        {
            dynamic acceptform = obj;
            var meta = new Meta();
            Helper helper = new Helper();
            // This action has no null check and no try/catch, so a null body, or a missing
            // PhoneNumber or Captcha, throws out of it. The captcha key is the Register name
            // followed by the phone number, the same scheme CheckResetPwd uses with ResetPwd.
            helper.CheckCaptcha(CaptchaType.Register.ToString() + acceptform.PhoneNumber.ToString(), acceptform.Captcha.ToString(), ref meta);
            var result = new BaseResponse<Object>();
            result.Meta = meta;
            result.Body = null;
            return result;
        }

        /// <summary>
        /// 商户注册
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Obsolete("App 不用注册商户，由后台帮忙注册")]
        public async Task<BaseResponse<Object>> AddMerchant()
        {
            var meta = new Meta();
            // The multipart body is read fully into memory. Form fields land in FormData and
            // uploaded files in FileContents.
            MultipartFormDataMemoryStreamProvider provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            // The json_data field must be present. Without it, the response carries UNKNOWN and a
            // message naming the field.
            if (provider.FormData["json_data"] == null)
            {
                meta.ErrorCode = ErrorCode.UNKNOWN.GetHashCode().ToString();
                meta.ErrorMsg = "json_data数据是空的";

                var errRes = new BaseResponse<Object>();
                errRes.Meta = meta;
                errRes.Body = null;
                return errRes;
            }
            // The JSON text is parsed without a try/catch, so malformed json_data throws out of
            // the action.
            var obj = JsonConvert.DeserializeObject<JObject>(provider.FormData["json_data"]);
            var files = provider.FileContents;
            // The parsed form and the in-memory files go together to MerchantInfo.Register, which
            // reports its result through meta. The body stays null.
            _merchantInfo.Register(obj, ref meta, files);
            var result = new BaseResponse<Object>();
            result.Meta = meta;
            result.Body = null;
            return result;
        }
    }
}
