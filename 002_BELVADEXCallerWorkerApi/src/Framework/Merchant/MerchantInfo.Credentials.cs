/*
 * Groups merchant credential helpers: captcha checking, register-picture upload, picture-count
 * validation, logout and password reset. Most report their outcome through the meta reference. The
 * picture validator instead returns a Meta on failure or null on success. Repositories come from
 * the Ioc kernel with no shared unit of work. ResetPwd ends by issuing a fresh token in the same
 * way Login does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.CAPTCHA;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Infrastructure;

namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    public partial class MerchantInfo
    {

        /// <summary>
        /// The captcha is found by key and compared with randomstr exactly, case included. A match
        /// deletes it so it works once. A mismatch leaves it stored for another attempt.
        /// </summary>
        public bool CheckCaptcha(string key, string randomstr, ref WebApiCommon.Meta meta)
        {
            //检查验证码是否有效
            var captcha = Ioc.Kernel.Get<ICAPTCHARepository>().First(key);
            if (captcha == null)
            {
                meta.ErrorCode = ErrorCode.CaptchaInvalid.GetHashCode().ToString();
                meta.ErrorMsg = "无效验证码或者验证码已超时";
                return false;
            }

            //检查验证码
            if (!captcha.Value.Equals(randomstr))
            {
                meta.ErrorCode = ErrorCode.CaptchaError.GetHashCode().ToString();
                meta.ErrorMsg = "验证码错误，请确认后重新输入";
                return false;
            }
            //移除验证码
            Ioc.Kernel.Get<ICAPTCHARepository>().Delete(captcha);  //验证码只能用一次

            meta.ErrorCode = ErrorCode.AcceptSuccessfuly.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.AcceptSuccessfuly);

            return true;

        }

        /// <summary>
        /// Meta is always set to success here. The returned map groups stored file names by
        /// category key, which Register sorts into picture lists.
        /// </summary>
        public Dictionary<string, List<string>> UploadMerchantRegisterPic(Collection<HttpContent> files, ref WebApiCommon.Meta meta)
        {
            var dic= UploadResource.PostMerchantRegisterPic(files, UserTypeEnum.Merchant);
            meta.ErrorCode = ErrorCode.AcceptSuccessfuly.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.AcceptSuccessfuly);

            return dic;
        }

        /// <summary>
        /// Returns null when the pictures pass. Exactly one licence scan is required, with at most
        /// 3 facade and 6 internal pictures, and zero of either is allowed. For example, two
        /// licence scans fail the first check.
        /// </summary>
        private Meta ValidatePicture(MerchantRegisterApplicationForms merchant)
        {

            var m = new Meta();

            if (merchant.BusinessLicensePictures.Count != 1)
            {
                m.ErrorCode = ErrorCode.ParemeterError.GetHashCode().ToString();
                m.ErrorMsg = "必须提供营业执照扫描件一张！";
                return m;
            }
            if (merchant.FacadePictures.Count > 3)
            {
                m.ErrorCode = ErrorCode.ParemeterError.GetHashCode().ToString();
                m.ErrorMsg = "最多只能上传三张门面照！";
                return m;
            }
            if (merchant.InternalPictures.Count > 6)
            {
                m.ErrorCode = ErrorCode.ParemeterError.GetHashCode().ToString();
                m.ErrorMsg = "内部照和员工服务照最多只能上传六张！";
                return m;
            }
            return null;
        }

        #region 退出
        public bool LoginOut(dynamic acceptform, ref Meta meta)
        {
            string key = acceptform.Token?.ToString();
            try
            {
                // Deleting the token ends the session. Any exception, including one for a null or
                // unknown key, is swallowed, so logout always reports success.
                Ioc.Kernel.Get<ITokenRepository>().Delete(key);
            }
            catch (Exception)
            {
            }
            meta.ErrorCode = ErrorCode.AcceptSuccessfuly.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.AcceptSuccessfuly);

            return true;
        }
        #endregion

        #region 重置密码

        /// <summary>
        /// Returns the new token on success, or an empty string when the merchant is missing or the
        /// password pattern is rejected.
        /// </summary>
        public string ResetPwd(dynamic acceptform, ref Meta meta)
        {
            string phone = acceptform.Phone?.ToString();

            // The merchant is found by its own phone number among non-deleted merchants. User is
            // loaded because the password and device live on it.
            DomainModel.Aggregate.Merchant m = Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.User).FirstOrDefault(x => !x.IsDelete && x.PhoneNumber == phone);
            if (m == null || m.User == null)
            {
                meta.ErrorCode = ErrorCode.MerchantNotExist.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MerchantNotExist);
                return string.Empty;
            }

            // CheckPasswordPattern writes meta itself on rejection. A missing Password throws here
            // because ToString is called without a null check.
            if (!new Helper().CheckPasswordPattern(acceptform.Password.ToString(), ref meta))
                return string.Empty;

            var device = m.User.MobileDevice;
            device.DeviceId = acceptform.DeviceId?.ToString();
            // The password is stored as given, which matches PhoneSignIn's direct string
            // comparison.
            m.User.Password = acceptform.Password?.ToString();
            Ioc.Kernel.Get<MerchantProcessor>().Edit(m);

            meta.ErrorCode = ErrorCode.AcceptSuccessfuly.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.AcceptSuccessfuly);

            var token = Guid.NewGuid().ToString("N");
            // The token is tied to the user's id, so the client is signed in right after the
            // reset.
            Ioc.Kernel.Get<TokenRepository>().Add(new Token() { Key = token, UserId = m.User.UserId });
            return token;
        }
        #endregion
    }
}
