/*
 * Issues and checks one-time SMS verification codes, validates session tokens and checks password
 * format for the worker API, reporting each outcome through the caller's Meta. SendCaptcha first
 * checks the phone against the merchant or worker repository, then stores a four-digit code under
 * a purpose-prefixed key and texts it. CheckCaptcha later looks up that same key and deletes the
 * record on a correct match. Repositories and storage are resolved from the Ninject kernel on each
 * call, so no state is held in Helper itself.
 */
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using System;
using System.Linq;
using System.Web;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.CAPTCHA;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common.Enum;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    public partial class Helper
    {
        /// <summary>
        /// These values are compared with the integer cast of acceptform.Type; each selects both
        /// the account-existence rule and the CaptchaType prefix used for the stored key.
        /// </summary>
        private const int accept_register = 1;
        private const int accept_factor = 2;
        private const int accept_resetpassword = 3;
        private const int accept_changephone = 4;
        private const int accept_quicklogin = 5;

        /// <summary>
        /// On every path meta.ErrorCode and ErrorMsg are overwritten, and an early return skips
        /// code generation entirely, so callers must read meta rather than assume an SMS was sent.
        /// </summary>
        public void SendCaptcha(dynamic acceptform, ref Meta meta, UserTypeEnum userType = UserTypeEnum.Worker)
        {
            string phone = acceptform.Phone?.ToString();

            // Merchant requests check the merchant table; any other userType, including the Worker
            // default, falls to the worker table in the else branch.
            if (userType == UserTypeEnum.Merchant)
            {
                var repository = Ioc.Kernel.Get<IMerchantRepository>();
                var merchant = repository.First(x => x.PhoneNumber == phone && !x.IsDelete);

                // Login-factor, reset-password and change-phone codes only make sense for an
                // existing account, so a phone with no non-deleted record is rejected here.
                if (accept_factor == (int)acceptform.Type || accept_resetpassword == (int)acceptform.Type || accept_changephone == (int)acceptform.Type)
                {
                    if (merchant == null)
                    {
                        meta.ErrorCode = ErrorCode.账号不存在.GetHashCode().ToString();
                        meta.ErrorMsg = "该手机号码尚未注册，请先联系业务人员注册";
                        return;
                    }
                }

                // Registration is the inverse case: a phone already held by a non-deleted account
                // is refused. Quick-login (5) passes through both checks with no account lookup
                // effect.
                if (accept_register == (int)acceptform.Type)
                {
                    if (merchant != null)
                    {
                        meta.ErrorCode = ErrorCode.手机号已存在.GetHashCode().ToString();
                        meta.ErrorMsg = ErrorCode.手机号已存在.GetDescriptionFromEnumValue();
                        return;
                    }
                }
            }
            else
            {
                var repository = Ioc.Kernel.Get<IWorkerRepository>();
                var worker = repository.First(x => x.PhoneNumber == phone && !x.IsDelete);

                if (accept_factor == (int)acceptform.Type || accept_resetpassword == (int)acceptform.Type || accept_changephone == (int)acceptform.Type)
                {
                    if (worker == null)
                    {
                        meta.ErrorCode = ErrorCode.账号不存在.GetHashCode().ToString();
                        meta.ErrorMsg = "该手机号码尚未注册，请先联系业务人员注册";
                        return;
                    }
                }

                if (accept_register == (int)acceptform.Type)
                {
                    if (worker != null)
                    {
                        meta.ErrorCode = ErrorCode.手机号已存在.GetHashCode().ToString();
                        meta.ErrorMsg = ErrorCode.手机号已存在.GetDescriptionFromEnumValue();
                        return;
                    }
                }
            }

            // The code is four random digits, and the same string is both stored and placed in the
            // SMS.
            string randomstr = Utility.GetRandNumber(4);

            ICAPTCHA captcha = new CAPTCHA();

            // The key is the CaptchaType prefix followed by the phone, e.g. CaptchaType.Regist +
            // phone; CheckCaptcha must be given the same prefix-plus-phone string to find it.
            if (accept_factor == (int)acceptform.Type)
            {
                captcha.Key = CaptchaType.Factor + acceptform.Phone.ToString();
            }
            else if (accept_register == (int)acceptform.Type)
            {
                captcha.Key = CaptchaType.Regist + acceptform.Phone.ToString();
            }
            else if (accept_resetpassword == (int)acceptform.Type)
            {
                captcha.Key = CaptchaType.ResetPassword + acceptform.Phone.ToString();
            }
            else if (accept_changephone == (int)acceptform.Type)
            {
                captcha.Key = CaptchaType.ChangePhone + acceptform.Phone.ToString();
            }
            else if (accept_quicklogin == (int)acceptform.Type)
            {
                captcha.Key = CaptchaType.QuickLogin + phone;
            }

            // The stored expiry is five minutes after issue.
            captcha.DateTime = DateTimeOffset.Now.AddMinutes(5);
            captcha.Value = randomstr;

            var repositoryICAPTCHA = Ioc.Kernel.Get<ICAPTCHARepository>();
            // The SMS is sent only after the repository accepts the code, so a text never carries
            // a code that cannot be looked up.
            if (repositoryICAPTCHA.Add(captcha))
            {
                SMS.Instance.SendSMS(acceptform.Phone.ToString(), string.Format(MessageHelper.GetMessageContent("captcha", "content"), randomstr), true);
                meta.ErrorCode = ErrorCode.请求成功.GetHashCode().ToString();
                meta.ErrorMsg = $"验证码已发送至手机{phone}";
            }
            else
            {
                //验证码生成失败
                meta.ErrorCode = ErrorCode.生成验证码失败.GetHashCode().ToString();
                meta.ErrorMsg = $"验证码发送失败{phone}";
            }
        }

        /// <summary>
        /// 校验验证码
        /// </summary>
        /// <param name="key"></param>
        /// <param name="randomstr"></param>
        /// <param name="meta"></param>
        /// <returns></returns>
        public bool CheckCaptcha(string key, string randomstr, ref Meta meta)
        {
            // Looks up by the full prefixed key built in SendCaptcha; a missing record and a wrong
            // value produce different error codes.
            var repository = Ioc.Kernel.Get<ICAPTCHARepository>();
            var captcha = repository.First(key);
            if (captcha == null)
            {
                meta.ErrorCode = ErrorCode.验证码不存在.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.验证码不存在.GetDescriptionFromEnumValue();
                return false;
            }
            // Equals is an exact, case-sensitive string comparison, so surrounding spaces in
            // randomstr cause a mismatch.
            if (!captcha.Value.Equals(randomstr))
            {
                meta.ErrorCode = ErrorCode.验证码错误.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.验证码错误.GetDescriptionFromEnumValue();
                return false;
            }

            // Deleting only after a match makes each code single-use, while wrong guesses leave
            // the record in place for another attempt.
            repository.Delete(captcha);
            meta.ErrorCode = ErrorCode.请求成功.GetHashCode().ToString();
            meta.ErrorMsg = ErrorCode.请求成功.GetDescriptionFromEnumValue();
            return true;
        }

        /// <summary>
        /// Returns the stored token object on success and leaves meta untouched; on failure it sets
        /// meta and returns null, so callers test the return value.
        /// </summary>
        public BELVADEX.Caller.Framework.Token.IToken VerifyToken(string token, ref Meta meta)
        {
            var repository = Ioc.Kernel.Get<BELVADEX.Caller.Framework.Token.ITokenRepository>();
            var tokener = repository.First(token);
            // Covers both an absent record and one whose Key is null or empty.
            if (string.IsNullOrEmpty(tokener?.Key))
            {
                meta.ErrorCode = ErrorCode.非法token.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.非法token.GetDescriptionFromEnumValue();
                return null;
            }

            return tokener;
        }

        /// <summary>
        /// 验证密码格式：6-12位，包括字母数字或字符
        /// </summary>
        /// <param name="Password"></param>
        /// <param name="meta"></param>
        /// <returns></returns>
        public bool CheckPasswordPattern(string Password, ref Meta meta)
        {
            // Accepts 6 to 12 characters from the class; \x22 is a double quote, and +-= forms a
            // range from '+' to '='. Example: "abc123" matches, "abc12" (5 characters) fails.
            string pattern = @"^[0-9a-zA-Z`~!@#$%\^&*()_+-={}|\[\]:\x22;'<>?,.]{6,12}$";
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
            // Password must not be null, since Regex.IsMatch throws on a null input.
            if (!regex.IsMatch(Password))
            {
                meta.ErrorCode = ErrorCode.密码格式不正确.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.密码格式不正确.GetDescriptionFromEnumValue();
                return false;
            }
            return true;
        }
    }
}
