/*
 * Handles a worker's account over the API: sign-in and sign-out tokens, password setting, checking
 * and reset, SMS captchas, profile and location edits, push device ids, and photo uploads and
 * removals. Each public method reads loosely typed fields from a dynamic form, often accepting an
 * older alternative field name. It reports the outcome by writing an error code into the ref Meta,
 * and returns null, false or an empty string on failure. Methods that act for a signed-in worker
 * start with GetWorker and stop when it yields null. Captcha keys are the CaptchaType name joined
 * to a phone number, so SendCaptcha and every later check must build the same key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service.Worker;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.CAPTCHA;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Common.Enum;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Infrastructure;
using BELVADEX.Caller.WorkerApi.Models.Client;
using BELVADEX.Caller.WorkerApi.Models.Worker;

namespace BELVADEX.Caller.WorkerApi.Framework.Worker
{
    public partial class WorkerInfo
    {
        #region 登录

        /// <summary>
        /// 登录：UserName（v1 为 UserID）、PassWord（v1 为 Password）、PushDeviceID、PushDeviceType
        /// </summary>
        public TokenResponse Login(dynamic acceptform, ref Meta meta)
        {
            // UserName wins when present; otherwise UserID is used. If both are absent, a null
            // login name goes on to PhoneSignIn.
            string loginName = (acceptform.UserName ?? acceptform.UserID)?.ToString();
            string password = (acceptform.PassWord ?? acceptform.Password)?.ToString();
            // Sign-in is limited to worker accounts by passing UserType.Worker as an int.
            var result = Ioc.Kernel.Get<LogonProcessor>().PhoneSignIn(loginName, password, (int)UserType.Worker);
            if (!result.IsSuccess)
            {
                // The processor's own error code and message are passed straight to the client.
                SetMeta(ref meta, result.ErrorCode, result.Message);
                return null;
            }
            var repository = Ioc.Kernel.Get<IWorkerRepository>();
            // Valid credentials are not enough: the user also needs a worker record that is not
            // soft-deleted. Without one, no token is issued.
            var worker = repository.First(a => a.UserId == result.ResultObject.UserId && !a.IsDelete);
            if (worker == null)
            {
                SetMeta(ref meta, ErrorCode.Error_Get_WorkerIsNotExist, "工人信息不完整，请联系客服");
                return null;
            }
            string pushDeviceId = acceptform.PushDeviceID?.ToString();
            // The stored push device changes only when a non-empty id is sent. PushDeviceType
            // defaults to 0, and Convert.ToInt32 throws on non-numeric text.
            if (!string.IsNullOrEmpty(pushDeviceId))
            {
                worker.PushDeviceId = pushDeviceId;
                worker.PushDeviceType = Convert.ToInt32(acceptform.PushDeviceType ?? 0);
                repository.Save(worker);
            }
            // The "N" format gives 32 hex digits with no hyphens. The token maps to the user id in
            // ITokenRepository.
            var token = Guid.NewGuid().ToString("N");
            Ioc.Kernel.Get<ITokenRepository>().Add(new Token { Key = token, UserId = worker.UserId });
            SetMeta(ref meta, ErrorCode.Success);
            // IsMerchantWorker is sent as the string "1" when the worker has any MerchantId, and
            // "0" otherwise.
            return new TokenResponse
            {
                Token = token,
                UserId = worker.UserId.ToString(),
                IsMerchantWorker = worker.MerchantId != null ? "1" : "0",
                Realname = worker.Name
            };
        }

        /// <summary>
        /// 退出登录：删除 Token
        /// </summary>
        public bool LoginOut(dynamic acceptform, ref Meta meta)
        {
            // Success is reported and true is returned whether or not a Token field was sent.
            Ioc.Kernel.Get<ITokenRepository>().Delete(acceptform.Token?.ToString());
            SetMeta(ref meta, ErrorCode.AcceptSuccessfuly);
            return true;
        }

        #endregion

        #region 密码

        /// <summary>
        /// 设置密码：Token、NewPassWord
        /// </summary>
        public bool SetPwd(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            // A missing NewPassWord becomes an empty string, so CheckPasswordPattern alone decides
            // whether it is acceptable.
            string password = acceptform.NewPassWord?.ToString() ?? string.Empty;
            // On a failed pattern check, this method returns without writing meta itself.
            if (!new Helper().CheckPasswordPattern(password, ref meta))
            {
                return false;
            }
            var user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == worker.UserId);
            user.Password = password;
            Ioc.Kernel.Get<IUserRepository>().Save(user);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// 校验密码：Token、NewPassWord（旧密码）
        /// </summary>
        public bool CheckPassword(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            var user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == worker.UserId);
            // NewPassWord carries the current password here. The comparison is an exact,
            // case-sensitive string match, and a missing field (null) never equals a stored
            // non-null password.
            if (user.Password != acceptform.NewPassWord?.ToString())
            {
                SetMeta(ref meta, ErrorCode.IncorrectPassword);
                return false;
            }
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// 忘记密码验证手机验证码：UserName、Captcha；只校验，不使用验证码
        /// </summary>
        public bool CheckResetPwd(dynamic acceptform, ref Meta meta)
        {
            // Accepts Captcha or the older Code field for the code.
            string phone = (acceptform.UserName ?? acceptform.UserID)?.ToString();
            string code = (acceptform.Captcha ?? acceptform.Code)?.ToString();
            // Enum-plus-string concatenation uses the enum name: phone "123" gives key
            // "ResetPwd123". With use left false, the code stays valid for the later ResetPwd
            // call.
            return CheckCaptcha(CaptchaType.ResetPwd + phone, code, ref meta);
        }

        /// <summary>
        /// 忘记密码：UserName、Captcha（v1 为 UserID、Password）；验证通过后返回 Token，有 Password 时同时重设密码
        /// </summary>
        public string ResetPwd(dynamic acceptform, ref Meta meta)
        {
            string phone = (acceptform.UserName ?? acceptform.UserID)?.ToString();
            var userRepository = Ioc.Kernel.Get<IUserRepository>();
            // The lookup is restricted to worker accounts, so a customer with the same phone gets
            // 账号不存在.
            var user = userRepository.First(a => a.LoginName == phone && a.UserType == UserType.Worker);
            if (user == null)
            {
                SetMeta(ref meta, ErrorCode.账号不存在);
                return string.Empty;
            }
            string captcha = acceptform.Captcha?.ToString();
            // With use set to true, the check goes through MerchantInfo.CheckCaptcha rather than
            // the local read-only path.
            if (captcha != null && !CheckCaptcha(CaptchaType.ResetPwd + phone, captcha, ref meta, true))
            {
                return string.Empty;
            }
            string password = acceptform.Password?.ToString();
            // Password is optional. When sent, it must pass the pattern check before it is saved,
            // and a failure stops the method before any token is issued.
            if (password != null)
            {
                if (!new Helper().CheckPasswordPattern(password, ref meta))
                {
                    return string.Empty;
                }
                user.Password = password;
                userRepository.Save(user);
            }
            // The returned token lets the client continue as this user, for example to call
            // SetPwd.
            var token = Guid.NewGuid().ToString("N");
            Ioc.Kernel.Get<ITokenRepository>().Add(new Token { Key = token, UserId = user.UserId });
            SetMeta(ref meta, ErrorCode.AcceptSuccessfuly);
            return token;
        }

        #endregion

        #region 验证码

        /// <summary>
        /// 发送验证码：clien 为 Register、UpdatePhone 或 ResetPwd，验证码的键为 clien + PhoneNumber
        /// </summary>
        public bool SendCaptcha(dynamic acceptform, ref Meta meta)
        {
            string phone = acceptform.PhoneNumber?.ToString();
            // The (string) cast fixes the TryParse overload on a dynamic value. A null clien makes
            // TryParse fail, and numeric text also parses, since Enum.TryParse accepts numbers.
            if (string.IsNullOrEmpty(phone) || !System.Enum.TryParse((string)acceptform.clien?.ToString(), out CaptchaType type))
            {
                SetMeta(ref meta, ErrorCode.ParameterError);
                return false;
            }
            // Only worker accounts count as registered.
            bool registered = Ioc.Kernel.Get<IUserRepository>().First(a => a.LoginName == phone && a.UserType == UserType.Worker) != null;
            // Changing to a number already in use is refused before any code is sent. The Register
            // type has no such check here.
            if (type == CaptchaType.UpdatePhone && registered)
            {
                SetMeta(ref meta, ErrorCode.手机号已存在);
                return false;
            }
            // A reset code is only sent to numbers that already have a worker account.
            if (type == CaptchaType.ResetPwd && !registered)
            {
                SetMeta(ref meta, ErrorCode.账号不存在);
                return false;
            }
            // The key has the same type-name-plus-phone shape that CheckCaptcha is later given.
            // The DateTime field holds the moment five minutes from now.
            var captcha = new CAPTCHA { Key = type + phone, Value = Utility.GetRandNumber(4), DateTime = DateTimeOffset.Now.AddMinutes(5) };
            // If the repository rejects the entry, no SMS is sent.
            if (!Ioc.Kernel.Get<ICAPTCHARepository>().Add(captcha))
            {
                SetMeta(ref meta, ErrorCode.生成验证码失败);
                return false;
            }
            // The message template comes from the "captcha" entry and has the code formatted into
            // it.
            SMS.Instance.SendSMS(phone, string.Format(MessageHelper.GetMessageContent("captcha", "content"), captcha.Value), true);
            SetMeta(ref meta, ErrorCode.请求成功, $"验证码已发送至手机{phone}");
            return true;
        }

        /// <summary>
        /// 校验验证码：use 为 true 时通过后验证码作废；否则只校验，不使用验证码（注册校验 CheckRegInfo、忘记密码校验 CheckResetPwd）
        /// </summary>
        public bool CheckCaptcha(string key, string randomstr, ref Meta meta, bool use = false)
        {
            // With use set to true, the whole check is delegated to MerchantInfo.CheckCaptcha;
            // only the use-false path below runs here.
            if (use)
            {
                return new Merchant.MerchantInfo().CheckCaptcha(key, randomstr, ref meta);
            }
            // A null result, for whatever reason the repository returns it, is reported as
            // CaptchaInvalid.
            var captcha = Ioc.Kernel.Get<ICAPTCHARepository>().First(key);
            if (captcha == null)
            {
                SetMeta(ref meta, ErrorCode.CaptchaInvalid, "无效验证码或者验证码已超时");
                return false;
            }
            // An exact string match is required. Nothing is removed on success, so the same code
            // can be checked again.
            if (captcha.Value != randomstr)
            {
                SetMeta(ref meta, ErrorCode.CaptchaError, "验证码错误，请确认后重新输入");
                return false;
            }
            SetMeta(ref meta, ErrorCode.AcceptSuccessfuly);
            return true;
        }

        #endregion

        #region 资料

        /// <summary>
        /// 工人详情：Token
        /// </summary>
        public WorkerInfoResponse GetWorkerInfo(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            SetMeta(ref meta, ErrorCode.Success);
            return new WorkerInfoResponse
            {
                Worker = new mWorker(Ioc.Kernel.Get<Queries.Query.IWorkerInfoQuery>().Find(worker.Id, 0)),
                DescribeResponse = $"{worker.Name}，您好",
                DetailedAddress = worker.DetailedAddress,
                Latitude = worker.Latitude,
                Location = worker.Location,
                Longitude = worker.Longitude,
                UserName = worker.Name,
                UserPhoto = string.IsNullOrEmpty(worker.HeadPortrait) ? string.Empty : PicturePath.HeadPicturePathFor1x1 + worker.HeadPortrait,
                ContactGuaranteed = worker.ContactGuaranteed ? "1" : "0",
                LifePictures = worker.LifePictures.Select(p => PicturePath.OtherPicturePath + p.Name).ToList(),
                WorkPictures = worker.WorkPictures.Select(p => PicturePath.OtherPicturePath + p.Name).ToList(),
                WorkLife = worker.WorkLife.ToString(),
                PayConfigResponse = new Models.Common.RechargeListResponse()
            };
        }

        /// <summary>
        /// 修改用户信息：Token、PassWordMd5、ConfirmPassword、DetailedAddress、EmergencyContact、EmergencyNum、WorkLife；只改传了的项
        /// </summary>
        public bool SetInfo(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            // The password changes only when PassWordMd5 is non-empty and equals ConfirmPassword
            // exactly. The value is stored as sent.
            string password = acceptform.PassWordMd5?.ToString();
            if (!string.IsNullOrEmpty(password))
            {
                if (password != acceptform.ConfirmPassword?.ToString())
                {
                    SetMeta(ref meta, ErrorCode.ParameterError, "两次输入的密码不一致");
                    return false;
                }
                var user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == worker.UserId);
                user.Password = password;
                Ioc.Kernel.Get<IUserRepository>().Save(user);
            }
            // An absent field keeps the old value, but a present empty string overwrites it.
            worker.DetailedAddress = acceptform.DetailedAddress?.ToString() ?? worker.DetailedAddress;
            worker.EmergencyContact = acceptform.EmergencyContact?.ToString() ?? worker.EmergencyContact;
            worker.EmergencyNum = acceptform.EmergencyNum?.ToString() ?? worker.EmergencyNum;
            string workLife = acceptform.WorkLife?.ToString();
            // WorkLife changes only for integer text: "5" sets 5, while "five" leaves the old
            // value.
            if (int.TryParse(workLife, out int years))
            {
                worker.WorkLife = years;
            }
            // The worker is saved even when only the password changed.
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// 更换手机号：Token、PassWord、NewPhoneNumber（v1 为 Code、NewTel，用 UpdatePhone 验证码）
        /// </summary>
        public bool UpdatePhone(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            // NewPhoneNumber wins over the older NewTel.
            string phone = (acceptform.NewPhoneNumber ?? acceptform.NewTel)?.ToString();
            var userRepository = Ioc.Kernel.Get<IUserRepository>();
            var user = userRepository.First(a => a.UserId == worker.UserId);
            string password = acceptform.PassWord?.ToString();
            if (password != null && user.Password != password)
            {
                SetMeta(ref meta, ErrorCode.IncorrectPassword);
                return false;
            }
            string code = acceptform.Code?.ToString();
            // The key is "UpdatePhone" plus the new number, matching a SendCaptcha call with clien
            // UpdatePhone for that number. The code is checked with use set to true, before the
            // duplicate check below.
            if (code != null && !CheckCaptcha(CaptchaType.UpdatePhone + phone, code, ref meta, true))
            {
                return false;
            }
            // An empty number and a number already held by another worker account both end with
            // 手机号已存在.
            if (string.IsNullOrEmpty(phone) || userRepository.First(a => a.LoginName == phone && a.UserType == UserType.Worker) != null)
            {
                SetMeta(ref meta, ErrorCode.手机号已存在);
                return false;
            }
            // The login name and the worker's phone are kept equal and are saved through their
            // separate repositories.
            user.LoginName = phone;
            userRepository.Save(user);
            worker.PhoneNumber = phone;
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// 上传地理位置：Token、Longitude、Latitude、Address、DetailedAddress（v1 为 X、Y）
        /// </summary>
        public bool UpdateLocation(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            // Longitude and Latitude are always overwritten, so sending neither name of either
            // field sets it to null. Location and DetailedAddress keep their old values when
            // absent.
            worker.Longitude = (acceptform.Longitude ?? acceptform.X)?.ToString();
            worker.Latitude = (acceptform.Latitude ?? acceptform.Y)?.ToString();
            worker.Location = acceptform.Address?.ToString() ?? worker.Location;
            worker.DetailedAddress = acceptform.DetailedAddress?.ToString() ?? worker.DetailedAddress;
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        /// <summary>
        /// 上传推送 DeviceID：Token、DeviceID
        /// </summary>
        public bool UpdatePushDeviceID(dynamic acceptform, ref Meta meta)
        {
            // DeviceID wins over PushDeviceID.
            return SetPushDevice(acceptform, (acceptform.DeviceID ?? acceptform.PushDeviceID)?.ToString(), ref meta);
        }

        /// <summary>
        /// 退出时清除 DeviceID：Token
        /// </summary>
        public bool ClearPushDeviceID(dynamic acceptform, ref Meta meta)
        {
            // Passing null clears the stored device id.
            return SetPushDevice(acceptform, null, ref meta);
        }

        /// <summary>
        /// Only PushDeviceId changes here; PushDeviceType keeps its last value.
        /// </summary>
        private bool SetPushDevice(dynamic acceptform, string deviceId, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return false;
            }
            worker.PushDeviceId = deviceId;
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        #endregion

        #region 照片

        /// <summary>
        /// 编辑头像：返回头像地址
        /// </summary>
        public string SetPhoto(dynamic acceptform, ref Meta meta, Collection<HttpContent> files)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return string.Empty;
            }
            // Only the first uploaded file is used; any others are ignored.
            if (files.Count == 0)
            {
                SetMeta(ref meta, ErrorCode.ParameterError, "请上传头像");
                return string.Empty;
            }
            // SaveFile stores the file in the "Head" category and returns the stored name. The
            // response prefixes it with the 1x1 head path.
            worker.HeadPortrait = UploadResource.SaveFile(files[0], "Head");
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            return PicturePath.HeadPicturePathFor1x1 + worker.HeadPortrait;
        }

        /// <summary>
        /// 上传生活照：返回全部生活照地址
        /// </summary>
        public List<string> UploadLifePictures(dynamic acceptform, ref Meta meta, Collection<HttpContent> files)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            // Each file becomes one new LifePicture. An empty collection adds nothing, but the
            // worker is still saved and the list returned.
            worker.LifePictures.AddRange(files.Select(f => new DomainModel.Aggregate.LifePicture { Name = UploadResource.SaveFile(f, "Other") }));
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            // Returns every life picture, old and new, not just the ones added by this call.
            return worker.LifePictures.Select(p => PicturePath.OtherPicturePath + p.Name).ToList();
        }

        /// <summary>
        /// 上传作品照：返回全部作品照地址
        /// </summary>
        public List<string> UploadWorkPictures(dynamic acceptform, ref Meta meta, Collection<HttpContent> files)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            if (worker == null)
            {
                return null;
            }
            worker.WorkPictures.AddRange(files.Select(f => new DomainModel.Aggregate.WorkPicture { Name = UploadResource.SaveFile(f, "Other") }));
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            return worker.WorkPictures.Select(p => PicturePath.OtherPicturePath + p.Name).ToList();
        }

        /// <summary>
        /// 删除生活照：Token、ImageURL
        /// </summary>
        public bool DelLifePicture(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            // The && stops before RemovePicture when no worker is found. The (string) cast gives
            // the generic call a static string argument instead of a dynamic one.
            return worker != null && RemovePicture(worker, worker.LifePictures, p => p.Name, (string)acceptform.ImageURL?.ToString(), ref meta);
        }

        /// <summary>
        /// 删除作品照：Token、ImageURL
        /// </summary>
        public bool DelWorkPicture(dynamic acceptform, ref Meta meta)
        {
            DomainModel.Aggregate.Worker worker = GetWorker(acceptform, ref meta);
            return worker != null && RemovePicture(worker, worker.WorkPictures, p => p.Name, (string)acceptform.ImageURL?.ToString(), ref meta);
        }

        /// <summary>
        /// Shared by both picture lists. It finds the picture by URL, drops it from the worker's
        /// list, deletes its row, and saves the worker.
        /// </summary>
        private bool RemovePicture<T>(DomainModel.Aggregate.Worker worker, List<T> pictures, Func<T, string> name, string url, ref Meta meta) where T : class
        {
            // A picture matches when the URL ends with its stored name: ".../Other/a.jpg" matches
            // "a.jpg". Only the first match is removed, and an empty URL matches nothing.
            var picture = pictures.FirstOrDefault(p => !string.IsNullOrEmpty(url) && url.EndsWith(name(p)));
            if (picture == null)
            {
                SetMeta(ref meta, ErrorCode.NotFind, "照片不存在");
                return false;
            }
            // The entry is removed from the in-memory list, deleted through a Repository of the
            // same picture type, and then the worker is saved.
            pictures.Remove(picture);
            new BELVADEX.Caller.Data.Repository<T>().Delete(picture);
            Ioc.Kernel.Get<IWorkerRepository>().Save(worker);
            SetMeta(ref meta, ErrorCode.Success);
            return true;
        }

        #endregion
    }
}
