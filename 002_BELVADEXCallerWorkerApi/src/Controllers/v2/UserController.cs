/*
 * Signs a worker in with a phone number and a captcha, and also has a test action that echoes a
 * request header. QuickLogin checks the JSON body and the captcha first. It then opens one unit of
 * work and resolves every repository and the LogonProcessor from the Ninject kernel against it, so
 * all their reads and writes share one transaction. If no worker account matches the phone, the
 * latest registration form is read to explain why login is refused. A known worker is signed in
 * through LogonProcessor and given a new random token, which is saved before the transaction is
 * committed and the token returned.
 */
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service.Worker;
using Newtonsoft.Json.Linq;
using Ninject;
using Ninject.Parameters;
using System;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common.Enum;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Client;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    public class UserController: ApiController
    {
        /// <summary>
        /// Returns the raw value of the zjsh_version request header, read from the current HTTP
        /// context.
        /// </summary>
        public string Test()
        {
            return WebApiCommon.HeaderHelper.GetHeaderValue(System.Web.HttpContext.Current, "zjsh_version");
        }

        [HttpPost]
        public async Task<BaseResponse<TokenResponse>> QuickLogin(JObject obj)
        {
            // Body is set only on the success path, so every error response carries Meta alone.
            var response = new BaseResponse<TokenResponse>();

            // A body that is missing or cannot be bound arrives as null and is reported as
            // InvalidJson with that enum's description.
            if (obj == null)
            {
                response.Meta = new Meta
                {
                    ErrorCode = ErrorCode.InvalidJson.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.InvalidJson)
                };
                return response;
            }

            // With a dynamic JObject, an absent property reads as null, and the ?. calls then
            // yield null strings instead of throwing.
            dynamic param = obj;
            // Meta starts as NoError and each failure branch overwrites it. The success path
            // returns this untouched instance at the end.
            var meta = new Meta
            {
                ErrorCode = ErrorCode.NoError.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NoError)
            };
            try
            {
                string phone = param.LoginName?.ToString();
                string captcha = param.Captcha?.ToString();
                // DeviceId is not validated. It may be null and is only used for the device
                // comparison after sign-in.
                string deviceId = param.DeviceId?.ToString();

                if (string.IsNullOrWhiteSpace(phone))
                {
                    meta.ErrorCode = ErrorCode.InvalidJson.GetHashCode().ToString();
                    meta.ErrorMsg = "请输入手机号";
                    response.Meta = meta;
                    return response;
                }

                if (string.IsNullOrWhiteSpace(captcha))
                {
                    meta.ErrorCode = ErrorCode.InvalidJson.GetHashCode().ToString();
                    meta.ErrorMsg = "请输入验证码";
                    response.Meta = meta;
                    return response;
                }

                // The captcha is looked up under the QuickLogin enum name followed by the phone,
                // so a code issued for another purpose or another phone does not match. Any
                // changes CheckCaptcha makes to meta are replaced with IncorrectPassword.
                if (!new Helper()
                    .CheckCaptcha(CaptchaType.QuickLogin + phone, captcha, ref meta))
                {
                    meta.ErrorCode = ErrorCode.IncorrectPassword.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.IncorrectPassword);
                    response.Meta = meta;
                    return response;
                }

                var token = new TokenResponse();
                var actionResult = new ActionResult();
                var unitWork = Ioc.Kernel.Get<IUnitOfWork>();

                using (var transaction = unitWork.BeginTransaction())
                {
                    try
                    {
                        // The third argument makes the shared unit of work inherit into nested
                        // resolutions as well as these five objects.
                        var constructorArgument = new ConstructorArgument("unitOfWork", unitWork, true);

                        var userRepository = Ioc.Kernel.Get<IUserRepository>(constructorArgument);
                        var workerRepository = Ioc.Kernel.Get<IWorkerRepository>(constructorArgument);
                        var tokenRepository = Ioc.Kernel.Get<ITokenRepository>(constructorArgument);
                        var logonProcessor = Ioc.Kernel.Get<LogonProcessor>(constructorArgument);
                        var workerRegisterApplicationFormsRepository = Ioc.Kernel.Get<IWorkerRegisterApplicationFormsRepository>(constructorArgument);

                        // Only accounts of UserType.Worker match, so an account of another type
                        // with the same phone is treated as absent.
                        var user = await userRepository.All.FirstOrDefaultAsync(x => x.LoginName == phone && x.UserType == UserType.Worker);
                        if (user == null)
                        {
                            //查询工人信息登记表
                            var regWorker = workerRegisterApplicationFormsRepository.All.Include(x => x.AuditFlow).Where(x => !x.IsDelete).OrderByDescending(a => a.ApplicationFormsCreateDate)
                                .FirstOrDefault(a => a.PhoneNumber == phone);

                            // The newest form that is not deleted, ordered by creation date,
                            // decides the answer for a phone with no account.
                            if (regWorker == null)
                            {
                                meta.ErrorCode = ErrorCode.WorkerNotRegister.GetHashCode().ToString();
                                meta.ErrorMsg = "该手机号没有注册";
                                response.Meta = meta;
                                return response;
                            }

                            // The form must still point to a worker record that is not deleted, or
                            // the phone counts as unregistered.
                            var tmpWorker = workerRepository.First(a => a.Id == regWorker.WorkerId && !a.IsDelete);
                            if (tmpWorker == null)
                            {
                                meta.ErrorCode = ErrorCode.WorkerNotRegister.GetHashCode().ToString();
                                meta.ErrorMsg = "该手机号没有注册";
                                response.Meta = meta;
                                return response;
                            }

                            // Only audit flows built on the worker registration template are
                            // interpreted. Any other template is reported as a system error.
                            if (regWorker.AuditFlow.AuditTemplate == AuditTemplateEnum.WorkerRegisterAudit)
                            {
                                if (regWorker.ApplicationFormsStatus == ApplicationFormsStatusEnum.Auditing || regWorker.ApplicationFormsStatus == ApplicationFormsStatusEnum.PersonnelFilesReview)
                                {
                                    meta.ErrorCode = ErrorCode.UserNotFound.GetHashCode().ToString();
                                    var diffDate = DateTime.Now - regWorker.ApplicationFormsCreateDate;
                                    // This computes the working days left, capped to the range 1
                                    // to 7. A form 3 days old gives 7-3=4, a form under a day old
                                    // gives 7, and one older than 6 days gives 1.
                                    meta.ErrorMsg = "审核将会在" + (diffDate.Days <= 6 ? (diffDate.Days >= 1 ? (7 - diffDate.Days).ToString() : "7") : "1") + "个工作日内完成，请耐心等待！";
                                    response.Meta = meta;
                                    return response;
                                }
                                else if (regWorker.ApplicationFormsStatus == ApplicationFormsStatusEnum.AuditFailure)
                                {
                                    // The loop overwrites the message for each failing log, so the
                                    // last failed entry's advice wins. If no log failed, the
                                    // message keeps the NoError description.
                                    meta.ErrorCode = ErrorCode.ApplyAuthFail.GetHashCode().ToString();

                                    //显示未通过原因
                                    for (int i = 0; i < regWorker.AuditFlow.AuditLogs.Count; i++)
                                    {
                                        if (regWorker.AuditFlow.AuditLogs[i].IsPass == false)
                                        {
                                            meta.ErrorMsg = regWorker.AuditFlow.AuditLogs[i].AuditAdvice;
                                        }
                                    }
                                    response.Meta = meta;
                                    return response;
                                }
                            }
                            else
                            {
                                meta.ErrorCode = ErrorCode.SystemError.GetHashCode().ToString();
                                meta.ErrorMsg = "工人注册审核的审核模版不存在";
                                response.Meta = meta;
                                return response;
                            }
                        }
                        else
                        {
                            // An account with no live worker record is reported as incomplete
                            // data, not as an unregistered phone.
                            var tmpWorker = workerRepository.First(a => a.UserId == user.UserId && !a.IsDelete);
                            if (tmpWorker == null)
                            {
                                meta.ErrorCode = ErrorCode.SystemError.GetHashCode().ToString();
                                meta.ErrorMsg = "工人信息不完整，请联系客服";
                                response.Meta = meta;
                                return response;
                            }

                            //单次流程商户骑士判定
                            token.IsMerchantWorker = tmpWorker.MerchantId != null ? "1" : "0";

                            // The stored password is passed back in, so the verified captcha takes
                            // the place of the user typing the password.
                            actionResult = logonProcessor.PhoneSignIn(user.LoginName, user.Password, 0);
                        }

                        if (actionResult.IsSuccess)
                        {
                            token.UserId = user.UserId.ToString();
                            // 16 random bytes become 32 lowercase hex characters once
                            // BitConverter's dashes are removed.
                            var tokenBytes = new byte[16];
                            using (var rng = new RNGCryptoServiceProvider())
                            {
                                rng.GetBytes(tokenBytes);
                            }
                            token.Token = BitConverter.ToString(tokenBytes).Replace("-", "").ToLower();
                            // The device id is updated when none is stored or it differs from the
                            // request. This includes a request that sends no device id while one
                            // is stored.
                            if (string.IsNullOrWhiteSpace(user.MobileDevice?.DeviceId) || user.MobileDevice?.DeviceId != deviceId)
                            {
                                logonProcessor.UpdateDeviceId(user, deviceId);
                            }

                            //保存Token
                            tokenRepository.Add(new Token
                            {
                                Key = token.Token,
                                UserId = user.UserId
                            });
                        }
                        else
                        {
                            // The sign-in failure's own error code and message are passed through
                            // unchanged.
                            meta.ErrorCode = actionResult.ErrorCode.GetHashCode().ToString();
                            meta.ErrorMsg = actionResult.Message;
                            response.Meta = meta;
                            return response;
                        }

                        // Commit is reached only after the token row has been added. Every early
                        // return inside the using block leaves without calling Commit.
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the transaction are rolled back, and the exception's own
                        // message is returned to the caller.
                        transaction.RollBack();
                        LoggerHelper.Error(GetType().FullName, ex);
                        meta.ErrorCode = ErrorCode.SystemError.GetHashCode().ToString();
                        meta.ErrorMsg = ex.Message;
                        response.Meta = meta;
                        return response;
                    }
                }

                response.Body = token;
            }
            catch (Exception ex)
            {
                // Errors outside the transaction, such as in the captcha check, are logged and
                // answered with the generic SystemError description.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.SystemError.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SystemError);
            }

            // Reached on success or after the outer catch. It writes the final meta back, because
            // the earlier returns set it themselves.
            response.Meta = meta;
            return response;
        }
    }
}
