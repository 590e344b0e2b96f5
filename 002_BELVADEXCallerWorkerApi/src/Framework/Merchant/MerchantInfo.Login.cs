/*
 * Signs a merchant in. PhoneSignIn checks the login name and password for any user type, an
 * optional captcha is verified, and the device id is recorded. The user must then map to a
 * non-deleted merchant. On success a new token is stored and returned with the user id and a
 * binding flag derived from WxServerNumber. On failure meta carries a code from the sign-in result
 * and a message chosen per code.
 */
using DomainModel.Aggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service.Worker;
using Ninject;
using System;
using System.Linq;
using System.Web;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common.Enum;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Client;


namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    /// <summary>
    /// 商户
    /// </summary>
    public partial class MerchantInfo
    {
        #region 登陆

        /// <summary>
        /// 登陆
        /// </summary>
        /// <param name="acceptform"></param>
        /// <returns></returns>
        public TokenResponse Login(dynamic acceptform,ref Meta meta)
        {
            var responseObj = new TokenResponse();


            // No userType is passed, so any account type with this login passes here. Only the
            // merchant lookup below limits it to merchants.
            ActionResult<User> result = Ioc.Kernel
               .Get<LogonProcessor>()
               .PhoneSignIn(
                            acceptform.LoginName?.ToString(),
                            acceptform.Password?.ToString());

            if (result.IsSuccess)
            {
                //判断是否启用图片验证码
                var captcha = acceptform.Captcha?.ToString();
                // With a captcha, the device id is always overwritten. Without one, it is written
                // only when none is stored, so an existing binding stays.
                if (!string.IsNullOrEmpty(captcha))
                {
                    // The key is the enum name plus the login name, for example a login of alice
                    // gives "Loginalice". Helper's check writes meta when it fails.
                    if (!new Helper().CheckCaptcha(CaptchaType.Login.ToString() + acceptform.LoginName,
                                                   captcha, ref meta))
                    {
                        return responseObj;
                    }

                    //update device id
                    Ioc.Kernel
                       .Get<LogonProcessor>()
                       .UpdateDeviceId(result.ResultObject, acceptform.DeviceId?.ToString());
                }
                else
                {
                    if (string.IsNullOrEmpty(result.ResultObject.MobileDevice?.DeviceId))//首页免验证下要预防token遗失
                    {
                        //update device id
                        Ioc.Kernel
                           .Get<LogonProcessor>()
                           .UpdateDeviceId(result.ResultObject, acceptform.DeviceId?.ToString());
                    }
                }

                // The device update above has already been saved by the time this lookup runs. It
                // stays saved even if no merchant is found.
                var merchant = Ioc.Kernel.Get<IMerchantRepository>()
                                  .First(a => a.UserId == result.ResultObject.UserId && !a.IsDelete);

                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.NoMerchant.GetHashCode().ToString();
                    meta.ErrorMsg = "商户信息不完整，请联系客服";
                    // A missing merchant returns null rather than an empty response object.
                    responseObj = null;
                    return responseObj;
                }

                //微信绑定状态
                responseObj.IsWxMerchant = string.IsNullOrEmpty(merchant.WxServerNumber) ? "0" : "1";

                // The code comes from the sign-in result, but the message is always the success
                // description.
                meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESSFUL);
                // Format N gives 32 hex digits with no hyphens.
                var token = Guid.NewGuid().ToString("N");
                Ioc.Kernel.Get<TokenRepository>().Add(new Token()
                {
                    Key = token,
                    UserId = result.ResultObject.UserId
                });
                responseObj.Token = token;
                responseObj.UserId = result.ResultObject.UserId.ToString();
            }
            else
            {
                meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                // Only these two codes pass the processor's own message through. A missing user
                // gets a fixed text, and any other code uses its enum description.
                if (meta.ErrorCode == ErrorCode.DontHaveMore.GetHashCode().ToString() ||
                    meta.ErrorCode == ErrorCode.VerificationFail.GetHashCode().ToString())
                {
                    meta.ErrorMsg = result.Message;
                }
                else if (meta.ErrorCode == ErrorCode.UserNotExit.GetHashCode().ToString())
                {
                    meta.ErrorMsg = "该账号不存在，注册商户请加QQ：123456789";
                }
                else
                {
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(result.ErrorCode);
                }
            }

            return responseObj;
        }

        #endregion 登陆
    }
}
