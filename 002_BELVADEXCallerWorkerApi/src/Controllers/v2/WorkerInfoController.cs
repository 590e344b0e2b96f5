/*
 * Serves the worker side of the API: profile and login, password reset, photo uploads,
 * certification, captchas, registration, wallet and settlement records, work tags and pricing
 * units. Most actions are thin wrappers. Each creates a Meta, passes the request's JObject to the
 * shared WorkerInfo facade, which fills that Meta by ref and may return a body, then wraps both in
 * a BaseResponse. Upload actions first read a multipart body into memory, parse its json_data form
 * field into the JObject, and hand the file parts over as well. The tag actions, the description
 * lookup and the pricing-unit list skip the facade and query repositories from the Ninject kernel
 * directly. The tag actions first resolve the caller through Helper.VerifyToken and then load the
 * user record. Handled failures are reported through Meta.ErrorCode and Meta.ErrorMsg inside a
 * normal response body.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon;
using WebApiCommon.ResponseBody;
using BELVADEX.Caller.WorkerApi.Framework;
using BELVADEX.Caller.WorkerApi.Framework.Worker;
using System.Collections.Generic;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Enum;
using Newtonsoft.Json;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Data;
using System.Linq;
using DomainModel.Repository;
using Ninject.Parameters;
using BELVADEX.Caller.WorkerApi.Models.UploadImg;
using BELVADEX.Caller.WorkerApi.Models.Worker;
using BELVADEX.Caller.WorkerApi.Models.Client;
using BELVADEX.Caller.WorkerApi.Models.Tag;
using BELVADEX.Caller.WorkerApi.Common;
using BELVADEX.Caller.WorkerApi.Common.Enum;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// 工人专区
    /// </summary>
    public class WorkerInfoController: System.Web.Http.ApiController
    {
        /// <summary>
        /// One facade instance is created when the class is first used and serves every request.
        /// Web API builds a new controller per request, so any state this object keeps is shared by
        /// concurrent calls from all workers.
        /// </summary>
        static readonly BELVADEX.Caller.WorkerApi.Framework.Worker.WorkerInfo Workerinfo = new BELVADEX.Caller.WorkerApi.Framework.Worker.WorkerInfo();

        /// <summary>
        /// 工人详情
        /// </summary>
        /// <param name="json">
        /// Token 工人Token
        /// </param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// DescribeResponse 问候语
        /// DetailedAddress 工人当前详细地址
        /// Latitude 纬度
        /// Location 地址
        /// Longitude 经度
        /// UserName 工人姓名
        /// UserPhoto 头像
        /// PayConfigResponse 充值列表
        /// ContactGuaranteed 是否开启手机效验
        /// LifePictures 生活照片
        /// WorkPictures 作品照片
        /// WorkLife 从业年限
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<WorkerInfoResponse> Index(JObject obj)
        {
            // Same pattern as most actions below: the facade reads whatever it needs from the raw
            // JObject and writes its outcome into meta.
            var response = new BaseResponse<WorkerInfoResponse>();
            var meta = new Meta();          
            // The returned object becomes the body as is, so a client must check Meta.ErrorCode
            // before trusting the body.
            var WorkerInfo = Workerinfo.GetWorkerInfo(obj, ref meta);
            response.Meta = meta;
            response.Body = WorkerInfo;
            return response;
        }

        /// <summary>
        /// 工人登录
        /// </summary>
        /// <param name="json">
        /// UserName="" //用户名
        /// PassWord="" //密码
        /// PushDeviceID="" //设备ID
        /// PushDeviceType="" //设备类型
        /// </param>
        /// <remarks>
        /// http://localhost:12324/api/user/login
        /// </remarks>
        /// <returns>
        /// Token 登录账户身份认证
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<TokenResponse> Login(JObject obj)
        {
            var response = new BaseResponse<TokenResponse>();
            var meta = new Meta();
            // The facade returns the token wrapper directly; meta carries the reason when the
            // login is refused.
            var TokenResponse = Workerinfo.Login(obj, ref meta);
            response.Meta = meta;
            response.Body = TokenResponse;
            return response;
        }

        /// <summary>
        /// 工人登出
        /// </summary>
        /// <param name="json">
        /// Token 登录返回的Token
        /// </param>
        /// <remarks>
        /// http://localhost:12324/api/user/login
        /// </remarks>
        /// <returns>
        /// Token 登录账户身份认证
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> LoginOut(JObject obj)
        {
            var response = new BaseResponse<object>();
            var meta = new Meta();
            // Logout produces no data; the caller learns the outcome only from meta.
            Workerinfo.LoginOut(obj, ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 设置密码
        /// </summary>
        /// <param name="json"> 
        /// Token=""
        /// NewPassWord=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// Body 无
        /// </returns>        
        [System.Web.Http.HttpPost]
        public BaseResponse<object> SetPwd(JObject obj)
        {
            var response   = new BaseResponse<object>();
            var Meta = new Meta();
            // The facade's return value is not used; success or failure reaches the client only
            // through Meta.
            var Result = Workerinfo.SetPwd(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 忘记密码验证手机验证码
        /// </summary>
        /// <param name="json"> 
        /// UserName=""
        /// Captcha=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// Body 无
        /// </returns>        
        [System.Web.Http.HttpPost]
        public BaseResponse<object> CheckResetPwd(JObject obj)
        {
            var response = new BaseResponse<object>();
            var Meta = new Meta();
            // Checks the reset captcha for the given user name; the result value is dropped and
            // the body stays null, so only Meta reports whether the captcha matched.
            var Result = Workerinfo.CheckResetPwd(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 用户忘记密码
        /// </summary>
        /// <param name="json"> 
        /// UserName=""
        /// Captcha=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// Token 验证码获取的Token
        /// </returns>        
        [System.Web.Http.HttpPost]
        public BaseResponse<TokenResponse> ResetPwd(JObject obj)
        {
            var response = new BaseResponse<TokenResponse>();
            var Meta = new Meta();
            // The facade returns a bare token string, which is wrapped here so the body has the
            // same TokenResponse shape as Login.
            TokenResponse result = new TokenResponse();
            result.Token = Workerinfo.ResetPwd(obj, ref Meta);
            response.Meta = Meta;
            response.Body = result;
            return response;
        }

        /// <summary>
        /// 编辑头像
        /// </summary>
        /// <param name="json"> 
        /// Token=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// ImgPath 图片地址路径
        /// </returns>        
        [System.Web.Http.HttpPost]
        public  async System.Threading.Tasks.Task<BaseResponse<ImgPathResponse>> SetPhoto()
        {
            // The whole multipart body is buffered in memory by this provider. FormData and
            // FileContents are only populated after the await below has completed.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);

            // The JSON parameters travel as a form field named json_data next to the file parts. A
            // missing field gives null here.
            var json_data = provider.FormData["json_data"];
            JObject obj = JsonConvert.DeserializeObject<JObject>(json_data);

            var meta = new Meta();
            // The facade receives the uploaded file contents together with the parsed parameters
            // and returns the stored image path.
            string reuslt = Workerinfo.SetPhoto(obj, ref meta, provider.FileContents);

            // The path is returned in the body even if meta reports an error, in which case it
            // holds whatever the facade returned.
            ImgPathResponse path = new ImgPathResponse();
            path.ImgPath = reuslt;

            var response = new BaseResponse<ImgPathResponse>();
            response.Meta = meta;
            response.Body = path;
            return response;
        }

        /// <summary>
        /// 上传生活照
        /// </summary>
        /// <param name="json"> 
        /// Token=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// </returns>       
        public async System.Threading.Tasks.Task<BaseResponse<object>> UploadLifePictures()
        {
            // This action has no verb attribute. Because its name has no verb prefix, Web API's
            // default convention makes it answer POST.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);


			// The same json_data form field carries the token and other parameters, as in
			// SetPhoto.
			var json_data = provider.FormData["json_data"];
			JObject obj = JsonConvert.DeserializeObject<JObject>(json_data);

			var meta = new Meta();
            // All file parts of the request are handed over together. The facade's return value is
            // not used, so the outcome is only in meta.
            var Result = Workerinfo.UploadLifePictures(obj, ref meta, provider.FileContents);
            var response = new BaseResponse<object>();
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 上传作品照
        /// </summary>
        /// <param name="json"> 
        /// Token=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// </returns>       
        public async System.Threading.Tasks.Task<BaseResponse<object>> UploadWorkPictures()
        {
            // Same multipart flow as UploadLifePictures, for work pictures. This action also has
            // no verb attribute, so it defaults to POST.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);


			var json_data = provider.FormData["json_data"];
            JObject obj = JsonConvert.DeserializeObject<JObject>(json_data);

            var meta = new Meta();
            // The facade's result is dropped; Meta alone tells the client whether the pictures
            // were stored.
            var Result = Workerinfo.UploadWorkPictures(obj, ref meta, provider.FileContents);
            var response = new BaseResponse<object>();
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// PassWordMd5="" 用户密码MD5
        /// ConfirmPassword="" 确认密码
        /// DetailedAddress="" 当前详细地址
        /// EmergencyContact="" 紧急联系人姓名
        /// EmergencyNum="" 紧急联系人电话
        /// WorkLife=""       // 从业年限
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// </returns>        
        [System.Web.Http.HttpPost]
        public BaseResponse<object> SetInfo(JObject obj)
        {
            var response = new BaseResponse<object>();
            var Meta = new Meta();
            // The facade applies whichever profile fields are present in obj; nothing is echoed
            // back in the body.
            var Result = Workerinfo.SetInfo(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 更换手机号
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// PassWord="" 密码
        /// NewPhoneNumber="" 新手机号
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// </returns>        
        [System.Web.Http.HttpPost]
        public BaseResponse<object> UpdatePhone(JObject obj)
        {
            var response = new BaseResponse<object>();
            var Meta = new Meta();
            // Changing the phone number depends on checks inside the facade; this action only
            // relays the Meta it receives.
            var Result = Workerinfo.UpdatePhone(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        ///获取已经认证或认证中的认证信息
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// AdditionalConditionList;认证条件
        /// GroupName;团队名称
        /// IDFrontImg;身份证正面照
        /// IDMaskImage;身份证反面照
        /// IDNumber;身份证号
        /// IsEntrust;是否已经授权
        /// Leader;是否组长 1：是 0：否
        /// Realname;真实姓名
        /// ScreenType;屏蔽设置(缺少屏蔽的信息)
        /// SubmitDate;认证申请提交时间
        /// WorkerImgUrl;个人头像地址
        /// WorkerSystemType;工种类型
        /// WorkerSystemTypeList;工种类型列表(缺少工种类型的信息)
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<WorkerSystemCertificationResponse> GetCertificationInfo(JObject obj)
        {
            var response = new BaseResponse<WorkerSystemCertificationResponse>();
            var Meta = new Meta();
            // Returns the certification that is approved or in progress. The variable name says
            // UnCertification, but it holds the certified-side response type.
            WorkerSystemCertificationResponse workerSystemUnCertificationResponse = Workerinfo.GetCertificationInfo(obj, ref Meta);
            response.Meta = Meta;
            response.Body = workerSystemUnCertificationResponse;
            return response;
        }

        /// <summary>
        /// 获取还未认证的认证信息
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// </param>
        /// <returns>
        /// WorkerSystemType 工人工种类型
        /// RealName 真实姓名
        /// IdNumber 身份证号码
        /// IDFrontImg 身份证正面照
        /// IDMaskImage 身份证反面照
        /// WorkerImgUrl 个人头像地址
        /// IDMaskImgUrl 身份证反面照地址
        /// IDFrontImgUrl 身份证正面照地址
        /// WorkerSystemTypeList 工人工种类型列表
        /// </returns>       
        [System.Web.Http.HttpPost]
        public BaseResponse<WorkerSystemUnCertificationResponse> GetUnCertificationInfo(JObject obj)
        {
            var response = new BaseResponse<WorkerSystemUnCertificationResponse>();
            var Meta = new Meta();
            // Returns the data for a certification not yet applied for, for example the list of
            // worker types the client can choose from.
            WorkerSystemUnCertificationResponse workerSystemUnCertificationResponse = Workerinfo.GetUnCertificationInfo(obj, ref Meta);
            response.Meta = Meta;
            response.Body = workerSystemUnCertificationResponse;
            return response;
        }

        /// <summary>
        /// 申请认证
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// WorkerSystemType="" 工人工种类型
        /// RealName="" 真实姓名
        /// IdNumber="" 身份证号码
        /// IDFrontImg="" 身份证正面照
        /// IDMaskImage="" 身份证反面照
        /// AdditionalConditions="" 所填写的附加认证条件
        /// IsEntrust="" 是否已经授权(0:未授权|1:以授权)
        /// Leader="" 是否组长(长|0：非组)
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>        
        public async System.Threading.Tasks.Task<BaseResponse<object>> CertificationApply()
        {
            // Certification is applied for with a multipart upload, because the ID photos come as
            // file parts next to the json_data field. No verb attribute is present, so the action
            // defaults to POST.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);

            var json_data = provider.FormData["json_data"];
            JObject obj = JsonConvert.DeserializeObject<JObject>(json_data);

            var meta = new Meta();
            // The facade gets the parsed fields and the in-memory files together; its return value
            // is discarded.
            var Result = Workerinfo.CertificationApply(obj, ref meta, provider.FileContents);
            var response = new BaseResponse<object>();
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 撤销认证
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> CertificationRepeal(JObject obj)
        {
            var response = new BaseResponse<object>();
            var Meta = new Meta();
            // Withdrawing a pending certification returns no body; Meta holds the result.
            var Result = Workerinfo.CertificationRepeal(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 上传地理位置
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// Longitude="" //经度
        /// Latitude =""//纬度
        /// Address = ""//地址
        /// DetailedAddress = ""//详细地址
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> UpdateLocation(JObject obj)
        {
            var response = new BaseResponse<object>();
            var Meta = new Meta();
            // Longitude, latitude and address fields are read by the facade; the body is always
            // null.
            var Result = Workerinfo.UpdateLocation(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 删除生活照
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// ImageURL="" 生活照片网络地址
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> DelLifePicture(JObject obj)
        {
            var response = new BaseResponse<object>();
            var Meta = new Meta();
            // The picture is identified by its ImageURL field in obj; nothing is returned beyond
            // Meta.
            Workerinfo.DelLifePicture(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 删除作品照
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// ImageURL="" 作品照片网络地址
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> DelWorkPicture(JObject obj)
        {
            var response = new BaseResponse<object>();
            var Meta = new Meta();
            // Same as DelLifePicture but for work pictures.
            Workerinfo.DelWorkPicture(obj, ref Meta);
            response.Meta = Meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 上传推送需要的deviceID
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// DeviceID=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        /// <param name="obj"></param>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> UpdatePushDeviceID(JObject obj)
        {
            // Web API binds an empty or unparsable body to a null JObject. In that case the action
            // answers ParamsHasNull without calling the facade.
            if (obj == null)
            {
                var response1 = new BaseResponse<object>();
                // Converts the enum value into a string code and fetches the matching message
                // through EnumHelper; other error replies below build Meta the same way.
                response1.Meta = new Meta { ErrorCode = ErrorCode.ParamsHasNull.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParamsHasNull) };
                return response1;

            }
            var response = new BaseResponse<object>();
            var meta = new Meta();
            // The device ID stored here is what push notifications are sent to, and
            // ClearPushDeviceID removes it again at logout.
            Workerinfo.UpdatePushDeviceID(obj, ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;


        }

        /// <summary>
        /// 退出时把上传的DeviceID清除
        /// </summary>
        /// <param name="json"> 
        /// Token="" 用户Token
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> ClearPushDeviceID(JObject obj)
        {
            var response = new BaseResponse<object>();
            var meta = new Meta();
            // Clears the stored push device so a logged-out device stops receiving pushes; only
            // Meta is returned.
            Workerinfo.ClearPushDeviceID(obj, ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;

        }

        /// <summary>
        /// 校验密码
        /// </summary>
        /// <param name="json"> 
        /// Token=""用户令牌
        /// NewPassWord=""用户旧密码
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// Body 无
        /// </returns>
        public BaseResponse<object> CheckPassword(JObject obj)
        {
            // No verb attribute here either, so the action answers POST by default. The facade
            // compares the supplied password and reports the result in meta.
            var response = new BaseResponse<object>();
            var meta = new Meta();
            Workerinfo.CheckPassword(obj, ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 发送验证码
        /// client 为 Register：登陆验证手机号发送验证码；UpdatePhone：更新手机号发送验证码；ResetPwd：重置密码发送验证码
        /// </summary>
        /// <param name="json"> 
        /// Token=""
        /// clien=""
        /// PhoneNumber=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// Token 验证码获取Token
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> SendCaptcha(JObject obj)
        {
            var response = new BaseResponse<object>();
            var meta = new Meta();
            // Starts empty so the Contains checks below are safe when the header cannot be read.
            var UserAgent="";
            try
            {
                // Any failure while reading the header is swallowed, for example when there is no
                // current HttpContext or no User-Agent. UserAgent then stays empty.
                UserAgent = System.Web.HttpContext.Current.Request.UserAgent.ToString();
            }
            catch (System.Exception e)
            {
            }

            // Requests from Java or Apache HttpClient agents are only written to the monitor log.
            // Execution continues and the captcha is still sent for them.
            if (UserAgent.Contains("Apache-HttpClient") || UserAgent.Contains("java") || UserAgent.Contains("Java"))
            {
                LoggerHelper.Monitor("UserAgent.Contains(Apache - HttpClient java ) return null");
                LoggerHelper.Monitor(UserAgent);
            }

            // Which captcha kind is sent, and to which number, depends on fields the facade reads
            // from obj.
            Workerinfo.SendCaptcha(obj,ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 获取所有多文字描述
        /// </summary>
        /// <param name="json"> 
        /// DescriptionKey=""
        /// </param>
        /// <returns>
        /// Description 多文字信息
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg  错误消息
        /// </returns>        
        [System.Web.Http.HttpPost]
        public BaseResponse<DescriptionResponse> GetAllDescription(JObject obj)
        {
            var response = new BaseResponse<DescriptionResponse>();
            // DescriptionKey is required. GetValue returns null when the key is absent, and the
            // ToString call would then throw.
            var code = obj.GetValue("DescriptionKey").ToString();
            // ServiceId is optional, and its presence decides which of the two dictionaries is
            // searched.
            var serviceTypeId = obj["ServiceId"]?.ToString();
            if (string.IsNullOrEmpty(serviceTypeId))
            {
                // Without a service ID, entries are matched on key alone. When several entries
                // share the key, the newest by PastTime wins. For example, entries dated March and
                // June both match and the June one is returned.
                var description = Ioc.Kernel.Get<IDescriptionDictionariesItemRepository>().All.OrderByDescending(r => r.PastTime).FirstOrDefault(a => a.Key.Equals(code));
                // When nothing matches, Description is null; the reply still reports success.
                response.Body = new DescriptionResponse { Description = description?.Value };
            }
            else
            {
                // With a service ID, the newer dictionary is searched on service type and key
                // together, again taking the entry with the latest PastTime.
                var description = Ioc.Kernel.Get<INewDescriptionDictionariesItemRepository>().All.OrderByDescending(r => r.PastTime).FirstOrDefault(r => r.ServiceTypeId == serviceTypeId && r.Key == code);
                response.Body = new DescriptionResponse { Description = description?.Value };
            }
            // Success is written unconditionally, whether or not a description was found.
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            return response;
        }

        /// <summary>
        /// 工人注册验证
        /// </summary>
        /// <param name="json"> 
        /// Token=""
        /// clien=""
        /// PhoneNumber=""
        /// Captcha=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// Captcha 验证码
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> CheckRegInfo(JObject obj)
        {
            // Dynamic access lets the JSON properties be read as members. A missing PhoneNumber or
            // Captcha yields null, and the ToString call on it throws.
            dynamic json = obj;
            var response = new BaseResponse<object>();
            var meta = new Meta();
            // The captcha is looked up under a key made of the captcha type name followed by the
            // phone number. For example, Register with 13800000000 gives the key
            // Register13800000000. SendCaptcha must have stored the code under that same key.
            Workerinfo.CheckCaptcha(CaptchaType.Register.ToString() + json.PhoneNumber.ToString(), json.Captcha.ToString(), ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 校验工人是否绑定业务
        /// client 为 Register：登陆验证手机号发送验证码；UpdatePhone：更新手机号发送验证码；ResetPwd：重置密码发送验证码
        /// </summary>
        /// <param name="json">
        /// Token=""
        /// clien=""
        /// PhoneNumber=""
        /// </param>
        /// <returns>
        /// Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// Token 验证码获取Token
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> CheckHasAgent(JObject obj)
        {
            var response = new BaseResponse<object>();
            var meta = new Meta();
            // Only Meta carries the answer: whether the phone number is already bound to business.
            Workerinfo.CheckHasAgent(obj, ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 工人邀请注册 由服务端直接发送验证码到客户手机
        /// </summary>
        /// <param name="json">
        /// Captcha=""
        /// PhoneNumber=""
        /// ReferrerPhoneNumber=""
        /// </param>
        /// <returns>
          /// Meta.ErrorCode 错误码
          /// Meta.ErrorMsg 错误消息
          /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> CheckHasAgentEx(JObject obj)
        {
            var response = new BaseResponse<object>();
            var meta = new Meta();
            // The facade does the invitation work named in the summary, using the referrer's phone
            // number in obj.
            Workerinfo.CheckHasAgentEx(obj, ref meta);
            response.Meta = meta;
            response.Body = null;
            return response;
        }

        /// <summary>
        /// 工人注册
        /// </summary>
        /// <param name="json"> 
        /// UserName="" 用户名
        /// Captcha="" //验证码（测试阶段默认888888）
        /// ClientType="" //客户端类型是非必传参数，默认为iOS。
        /// PassWord="" //密码
        /// PhoneNumber="" //手机号码
        /// RealName="" //真实姓名
        /// WorkerSystemType="" //工种类型
        /// ConfirmPassWord="" //确认密码
        /// IDNumber="" //身份证号码
        /// AdditionalConditions="" //认证条件
        /// ReferrerPhoneNumber="" //邀请人手机号
        /// IsEntrust="" //是否已经授权(0:未授权|1:以授权)
        /// Leader="" //是否组长(长|0：非组)
        /// </param >
        /// <remarks>
        /// 
        /// </remarks>
        [System.Web.Http.HttpPost]
        public async System.Threading.Tasks.Task<BaseResponse<object>> AddWorker()
        {
            // The Meta is created before the body is read because the early-exit branch below
            // fills it.
            Meta meta = new Meta();

            // Registration arrives as multipart so that certification images can be sent in the
            // same request as the account fields.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);

            // A request without a json_data field is rejected before any parsing.
            // DeserializeObject would not accept a null string.
            if (provider.FormData["json_data"] == null)
            {
                // The reply uses the TagCountOutOfRange code with a custom message saying
                // json_data is empty, rather than a description from EnumHelper.
                meta.ErrorCode =  ErrorCode.TagCountOutOfRange.GetHashCode().ToString();
                meta.ErrorMsg ="json_data数据是空的";
                var response1= new BaseResponse<object>();
       
                response1.Meta = meta ;
                response1.Body = null;
              return response1;

        }

			// The JSON text is parsed into a JObject so the facade can read the registration
			// fields by name.
			JObject obj = JsonConvert.DeserializeObject<JObject>(provider.FormData["json_data"]);

            // All uploaded file parts go to Register; the facade decides which of them it uses.
            var files = provider.FileContents;

            // Register reports success or the failing validation only through meta; no account
            // data is returned.
            Workerinfo.Register(obj, ref meta, files);

			var response = new BaseResponse<object>();
            response.Meta = meta;
            response.Body = null;
            return response;

        }

        #region 钱包

       /// <summary>
       ///  获取我的收支记录行信息
       /// </summary>
       /// <param name="obj">
       ///  */Token 用户Token
       /// */PageIndex 页码
       /// */PageSize 每页记录行数
       /// */DateFrom 开始时间（yyyy-MM-dd）
       /// */DateTo 结束时间（yyyy-MM-dd）
       /// */SearchType 搜索类型（1是包含，2是以。。。开头，3是以。。。结尾）
       /// */KeyWord 关键词
       /// */SettlementType 结算类型
       /// /*已经 */
       /// Summary(历史搜索总金额), SettlementType（结算类别）,Amount（结算金额）, SettlementDate 结算日期, CreationTime 创建时间结算明细总行数
       /// ReasonForPayment(提现失败原因). 
       /// IsSucceed(提现状态). BalanceCredit(统计账户可用余额). 
       /// ServiceTypeName(服务类别). RealName(客户姓名).
       /// OrderageImage 客户头像.ServiceId. 服务类别componyId， .
       /// </param>
       /// <returns></returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<SettlementResponse> MySettlemet(JObject obj)
        {
            var meta = new Meta();
            // Paging, date range, keyword and settlement-type filters are all read from obj by the
            // facade. The returned summary and rows become the body.
            var data= Workerinfo.MySettlemet(obj, ref meta);

            var response = new BaseResponse<SettlementResponse>();
            response.Meta = meta;
            response.Body = data;
            return response;

        }
        /// <summary>
        /// 报表使用
        ///  获取我的收支记录行信息
        /// </summary>
        /// <param name="obj">
        ///  Token.cs 用户Token
        ///  PageIndex 页码
        ///  PageSize 每页记录行数
        ///  DateFrom 开始时间（yyyy-MM-dd）
        ///  DateTo 结束时间（yyyy-MM-dd）
        ///  SearchType 搜索类型（1是包含，2是以。。。开头，3是以。。。结尾）
        ///  KeyWord 关键词
        ///  SettlementType 结算类型
        ///  可传空Summary(历史搜索总金额), SettlementType（结算类别）,Amount（结算金额）, SettlementDate 结算日期, CreationTime 创建时间结算明细总行数
        ///  ReasonForPayment(提现失败原因).
        ///  IsSucceed(提现状态). BalanceCredit(统计账户可用余额).
        ///  ServiceTypeName(服务类别). RealName(客户姓名).
        ///  OrderageImage 客户头像.ServiceId. 服务类别componyId， .
        /// </param>
        /// 
        [System.Web.Http.HttpPost]
        public BaseResponse<SettlementInfoResponseList> MySettlemetList(JObject obj)
        {
            var meta = new Meta();
            // This variant feeds the report listing; the facade shapes its result as
            // SettlementInfoResponseList.
            var data = Workerinfo.MySettlemetList(obj, ref meta);

            var response = new BaseResponse<SettlementInfoResponseList>();
            response.Meta = meta;
            response.Body = data;
            return response;

        }

 /// <summary>
 /// 获取我的收支记录行信息
 /// </summary>
 /// <param name="obj">
 /// Token 用户Token
 /// PageIndex 页码
 /// PageSize 每页记录行数
 /// DateFrom 开始时间（yyyy-MM-dd）
 /// DateTo 结束时间（yyyy-MM-dd）
 /// SearchType 搜索类型（1是包含，2是以。。。开头，3是以。。。结尾）
 /// KeyWord 关键词
 /// SettlementType 结算类型
 /// 可传空Summary(历史搜索总金额), SettlementType（结算类别）,Amount（结算金额）, SettlementDate 结算日期, CreationTime 创建时间结算明细总行数
 /// ReasonForPayment(提现失败原因).
 /// IsSucceed(提现状态). BalanceCredit(统计账户可用余额).
 /// ServiceTypeName(服务类别). RealName(客户姓名).
 /// OrderageImage 客户头像.ServiceId. 服务类别componyId， .
 /// </param>
 [System.Web.Http.HttpPost]
        public BaseResponse<SettlementInfoResponseListEx> MySettlemetListEx(JObject obj)
        {

            // An empty result object is prepared so that every early exit still returns a non-null
            // body.
            var data = new SettlementInfoResponseListEx();
            var meta = new Meta();

            // The token is checked for presence here, before verification, so an absent or blank
            // Token gets TokenIsNull without a lookup.
            if (string.IsNullOrEmpty(obj["Token"]?.ToString()))
            {
                meta.ErrorCode= ErrorCode.TokenIsNull.GetHashCode().ToString();
                meta.ErrorMsg= EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenIsNull);
                var response1 = new BaseResponse<SettlementInfoResponseListEx>();
                response1.Meta = meta;
                response1.Body = data;
                return response1;
            }

            // VerifyToken returns null when the token is not accepted. It can also write to meta,
            // but the branch below overwrites that with TokenIsNull.
            var token1 = new Helper().VerifyToken(obj["Token"].ToString(), ref meta);
            if (token1 == null)
            {
                meta.ErrorCode = ErrorCode.TokenIsNull.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TokenIsNull);
                var response1 = new BaseResponse<SettlementInfoResponseListEx>();
                response1.Meta = meta;
                response1.Body = data;
                return response1;
            }

            // PageIndex and PageSize must both be present and non-empty. Only their presence is
            // checked here, not whether they parse as numbers.
            if (string.IsNullOrEmpty(obj["PageIndex"]?.ToString()) || string.IsNullOrEmpty(obj["PageSize"]?.ToString()))
            {
                meta.ErrorCode = ErrorCode.ParamsHasNull.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParamsHasNull);
                var response1 = new BaseResponse<SettlementInfoResponseListEx>();
                response1.Meta = meta;
                response1.Body = data;
                return response1;
            }

            // Unlike the other settlement calls, this one gets the verified user ID from the token
            // instead of leaving token handling to the facade.
            data = Workerinfo.MySettlemetListEx(obj, token1.UserId, ref meta);

            var response = new BaseResponse<SettlementInfoResponseListEx>();
            response.Meta = meta;
            response.Body = data;
            return response;

        }
        /// <summary>
        /// 或者得到结算类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// Body 结算类型列表
        /// Name 文件名称
        /// Value 文件值
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> GetSettlemetTypes(JObject obj)
        {
            // A fixed list of settlement categories for the client's filter menu. The value codes
            // are sent back as the SettlementType filter in the listing calls.
            var temps = new List<SettlementType>();
            // Value 0 is the entry meaning all categories.
            temps.Add(new SettlementType() { Name = "全部类型", Value = "0"});
            temps.Add(new SettlementType() { Name = "订单收入", Value = "10" });
            temps.Add(new SettlementType() { Name = "退款", Value = "11" });
            temps.Add(new SettlementType() { Name = "充值", Value = "50" });
            // The list is in display order, not numeric order. For example, 50 appears before 20,
            // and 62 before 61.
            temps.Add(new SettlementType() { Name = "奖励", Value = "20" });
            temps.Add(new SettlementType() { Name = "惩罚", Value = "30" });
            temps.Add(new SettlementType() { Name = "提现", Value = "70" });
            temps.Add(new SettlementType() { Name = "电话费", Value = "40" });
            temps.Add(new SettlementType() { Name = "推荐注册奖励", Value = "60" });
            temps.Add(new SettlementType() { Name = "推荐首单奖励", Value = "62" });
            temps.Add(new SettlementType() { Name = "推荐抽成", Value = "61" });

            // The anonymous wrapper serializes as an object with a single SettlementTypes array
            // property.
            var response = new BaseResponse<object>() { Body = new { SettlementTypes = temps } };
            response.Meta= new Meta { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };
            return response;
        }


        /// <summary>
        /// 或得到结算明细
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        ///  Token 用户Token
        ///  SettlementId 结算账户ID
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<SettlementDetailResponse> MySettlemetDetail(JObject obj)
        {
            var meta = new Meta();
            // SettlementId in obj selects the record. The facade returns its detail or leaves the
            // error in meta.
            var data = Workerinfo.MySettlemetDetail(obj, ref meta);

            var response = new BaseResponse<SettlementDetailResponse>();
            response.Meta = meta;
            response.Body = data;
            return response;

        }

        /// <summary>
        /// 获取用户账户信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        ///  Token 用户Token
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<UserAccountInfoList> GetUserAccountInfoList(JObject obj)
        {
            var meta = new Meta();
            // Lists the withdrawal accounts linked to the token's user.
            var data = Workerinfo.GetUserAccountInfoList(obj, ref meta);

            var response = new BaseResponse<UserAccountInfoList>();
            response.Meta = meta;
            response.Body = data;
            return response;

        }
        /// <summary>
        /// 获取用户的支付宝账号、姓名
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// Token 用户Token
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<UserAlipayAccount> GetUserAliPayAccount(JObject obj)
        {
            var meta = new Meta();           
            // Returns the Alipay account and real name held for the user, which
            // WithdrawApplyByAlipay expects the client to send back.
            var data = Workerinfo.GetUserAliPayAccount(obj, ref meta);

            var response = new BaseResponse<UserAlipayAccount>();
            response.Meta = meta;
            response.Body = data;
            return response;

        }

        /// <summary>
        /// 提现申请
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// Token.cs 用户Token
        /// AccountType  
        /// UserAccountId
        /// Amount
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> WithdrawApply(JObject obj)
        {
            var meta = new Meta();
            // The false flag selects the ordinary withdrawal path. WithdrawApplyByAlipay passes
            // true for the same facade method.
            Workerinfo.WithdrawApply(obj, ref meta,false);

            var response = new BaseResponse<object>();
            response.Meta = meta;            
            response.Body = null;
            return response;

        }

        /// <summary>
        /// 用支付宝提现
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> WithdrawApplyByAlipay(JObject obj)
        {
            var meta = new Meta();
            // Dynamic access reads the lower-case aliPayAccount and aliPayRealname properties. A
            // property that is absent comes back as null, and the null-conditional ToString keeps
            // it null.
            dynamic json = obj;

            string aliPayAccount = json.aliPayAccount?.ToString();
            string aliPayRealname = json.aliPayRealname?.ToString();
            // Both values are logged before validation, so rejected requests are traced as well.
            LoggerHelper.Monitor("WithdrawApplyByAlipay ：" +aliPayAccount+","+aliPayRealname);
            // Both the Alipay account and the real name must be non-empty. Otherwise the request
            // stops with TheAliPayAccountOrRealNameIsNull and no withdrawal is attempted.
            if (string.IsNullOrEmpty(aliPayAccount) || string.IsNullOrEmpty(aliPayRealname))
            {
                meta.ErrorCode = ErrorCode.TheAliPayAccountOrRealNameIsNull.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.TheAliPayAccountOrRealNameIsNull);
                var response1 = new BaseResponse<object>();

                response1.Meta = meta;
                response1.Body = null;

                return response1;
            }
            // The true flag switches the shared withdrawal logic to its Alipay variant.
            Workerinfo.WithdrawApply(obj, ref meta, true);            

            var response = new BaseResponse<object>();
            response.Meta = meta;
            response.Body = null;

            // The outcome code and message are logged after the facade returns, matching the entry
            // log above.
            LoggerHelper.Monitor("WithdrawApplyByAlipay ....resp：" +response.Meta.ErrorCode);
            LoggerHelper.Monitor("WithdrawApplyByAlipay ....resp：" + response.Meta.ErrorMsg);

            return response;

        }


        /// <summary>
        /// 添加账号
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// Token.cs 用户Token
        /// AccountType 账户类型（1是支付宝，2是银行卡）
        /// AccountCode账号
        /// Realname 提现姓名实名
        /// BankName 开户银行
        /// BankCity 开户城市码
        /// </returns>
        [Obsolete("提现账号增删需要联系客户后台改")]
        [System.Web.Http.HttpPost]
        public BaseResponse<object> AddUserAccountInfo(JObject obj)
        {

            // The unit of work is disposed at the end of the using block. If AddUserAccountInfo
            // throws, Commit is skipped and the transaction is not committed.
            var meta = new Meta();
            using (IUnitOfWork unitOfWork = DI.Ioc.Kernel.Get<IUnitOfWork>())
            {
                ITransaction transaction = unitOfWork.BeginTransaction();
                // With shouldInherit set to true, Ninject passes this same unitOfWork to every
                // dependency resolved further down the chain, so all repository work joins the
                // open transaction.
                var dbParam = new ConstructorArgument("unitOfWork", unitOfWork, true);
                // The JObject is passed as both of the first two arguments. The returned object is
                // not used.
                object result = Workerinfo.AddUserAccountInfo(obj, obj,ref meta,dbParam);
                // Commit runs whenever the call returns normally, even if meta holds an error
                // code.
                transaction.Commit();
            }
          

            var response = new BaseResponse<object>();
            response.Meta = meta;
            response.Body = null;
            return response;

        }

        /// <summary>
        /// 删除提现账号
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [Obsolete("提现账号增删需要联系客户后台改")]
        [System.Web.Http.HttpPost]
        public BaseResponse<object> DeleteUserAccountInfo(JObject obj)
        {
            var meta = new Meta();
            using (IUnitOfWork unitOfWork = DI.Ioc.Kernel.Get<IUnitOfWork>())
            {
                // Same transaction scope as AddUserAccountInfo: repositories resolved with dbParam
                // share the unit of work, and Commit is reached only if the delete call does not
                // throw.
                ITransaction transaction = unitOfWork.BeginTransaction();
                var dbParam = new ConstructorArgument("unitOfWork", unitOfWork, true);
                Workerinfo.DeleteUserAccountInfo(obj, ref meta, dbParam);
                transaction.Commit();
            }
            var response = new BaseResponse<object>();
            response.Meta = meta;
            response.Body = null;
            return response;

        }

        #endregion

        #region 工作标签
        /// <summary>
        /// 添加标签申请
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> AddTags(JObject json)
        {
            Meta meta = new Meta();
            var response = new BaseResponse<object>();
            // A missing Token becomes null here. VerifyToken then returns null with its reason in
            // meta, which is sent back unchanged.
            var token = new Helper().VerifyToken(json["Token"]?.ToString(), ref meta);
            if (token == null)
            {
                response.Meta = meta;
                return response;
            }
            // The user is loaded again from the repository because the tag owner is keyed on both
            // UserId and UserType.
            User user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == token.UserId);
            if (user == null)
            {
                response.Meta.ErrorCode = ErrorCode.UserIsNotExist.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UserIsNotExist);
                return response;
            }


            //// 最多20个标签
            int count = Ioc.Kernel.Get<ITagRepository>().Count(item => item.OwnerId == user.UserId
                        && item.OwnerType == user.UserType
                        && item.IsDelete == false
                        && (item.ApplicationFormsStatus == ApplicationFormsStatusEnum.Applying
                        || item.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success));
            // Only tags that are not deleted and are either pending or approved count toward the
            // limit of 20. For example, 15 approved plus 5 pending gives 20 and the request is
            // refused, while refused tags never count.
            if (count >= 20)
            {
                response.Meta.ErrorCode = ErrorCode.TagCountOutOfRange.GetHashCode().ToString();
                response.Meta.ErrorMsg = "最多设置20个标签哦";
                return response;
            }


            Tag tag = new Tag();
            // TagName is required; when it is missing the indexer returns null and ToString
            // throws.
            tag.TagName = json["TagName"].ToString();
            tag.OwnerId = user.UserId;
            tag.OwnerType = user.UserType;
            tag.ApplicationFormsCreateDate = DateTime.Now;
            // Every new tag starts in the Applying state, so it appears in GetAuditTags until an
            // audit decision moves it.
            tag.ApplicationFormsStatus = ApplicationFormsStatusEnum.Applying;
            tag.IsDelete = false;

            // 插入审核信息

            var myAuditStep = new AuditStep();
            // The audit flow starts at step number 1 of the worker work-tag audit template.
            myAuditStep = Ioc.Kernel.Get<IAuditStepRepository>().First(a => a.AuditTemplateId == AuditTemplateEnum.ManWorkerWorkTagAudit && a.No == 1);
            // Without that audit step the request fails with an exception instead of a Meta error,
            // and no tag is stored.
            if (myAuditStep == null)
                throw new NotSupportedException("myAuditStep");
            // The tag carries its own audit flow, pointing at the current step and the template
            // that step belongs to.
            tag.AuditFlow = new AuditFlow();
            tag.AuditFlow.AuditStepNow = myAuditStep;
            tag.AuditFlow.AuditTemplate = myAuditStep.AuditTemplateId; //// 指使用的审核模板

            // The tag is saved only after all checks have passed, with its audit flow attached.
            Ioc.Kernel.Get<ITagRepository>().Add(tag);
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            return response;
        }

        /// <summary>
        /// 获取成功列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns>
        /// TagName(标签名称)，Id(标签ID)，Order(排序数值)
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<TagListResponse> GetSuccessTags(JObject json)
        {
            Meta meta = new Meta();
            var response = new BaseResponse<TagListResponse>();


            var token = new Helper().VerifyToken(json["Token"]?.ToString(), ref meta);
            if (token == null)
            {
                response.Meta = meta;
                return response;
            }



            User user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == token.UserId);
            if (user == null)
            {
                response.Meta.ErrorCode = ErrorCode.UserIsNotExist.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UserIsNotExist);
                return response;
            }

            // Lists the user's non-deleted tags whose application succeeded. GetFailTags and
            // GetAuditTags run the same query with Refused and Applying instead.
            IList<Tag> founds = Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == user.UserId && a.OwnerType == user.UserType && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success && a.IsDelete == false);
            // TagListResponse is built from the matching tags; an empty list still produces a
            // success reply.
            TagListResponse result = new TagListResponse(founds);
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            response.Body = result;
            return response;
        }

        /// <summary>
        /// 获取失败列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns>
        /// TagName(标签名称)，Id(标签ID)，RefuseReason(拒绝原因)
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<TagListResponse> GetFailTags(JObject json)
        {
            Meta meta = new Meta();
            var response = new BaseResponse<TagListResponse>();


            var token = new Helper().VerifyToken(json["Token"]?.ToString(), ref meta);
            if (token == null)
            {
                response.Meta = meta; 
                return response;
            }


            User user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == token.UserId);
            if (user == null)
            {
                response.Meta.ErrorCode = ErrorCode.UserIsNotExist.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UserIsNotExist);
                return response;
            }

            // Filters on the Refused status so the client can show refused tags with their
            // reasons.
            IList<Tag> founds = Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == user.UserId && a.OwnerType == user.UserType && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Refused && a.IsDelete == false);
            TagListResponse result = new TagListResponse(founds);
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            response.Body = result;
            return response;
        }

        /// <summary>
        /// 获取审核中列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns>
        /// TagName(标签名称)，Id(标签ID)
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<TagListResponse> GetAuditTags(JObject json)
        {
            Meta meta = new Meta();
            var response = new BaseResponse<TagListResponse>();


            var token = new Helper().VerifyToken(json["Token"]?.ToString(), ref meta);
            if (token == null)
            {
                response.Meta = meta; 
                return response;
            }


            User user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == token.UserId);
            if (user == null)
            {
                response.Meta.ErrorCode = ErrorCode.UserIsNotExist.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UserIsNotExist);
                return response;
            }

            // Filters on the Applying status, the state that AddTags gives every new tag.
            IList<Tag> founds = Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == user.UserId && a.OwnerType == user.UserType && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Applying && a.IsDelete == false);
            TagListResponse result = new TagListResponse(founds);
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            response.Body = result;
            return response;
        }

        /// <summary>
        /// 删除标签列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns>
        /// <IDs>标签ID数组</IDs>
        /// </returns>
        [System.Web.Http.HttpPost]
        public BaseResponse<object> DelTags(JObject json)
        {
            Meta meta = new Meta();
            var response = new BaseResponse<object>();


            var token = new Helper().VerifyToken(json["Token"]?.ToString(), ref meta);
            if (token == null)
            {
                response.Meta = meta; 
                return response;
            }


            // IDs must be a JSON array of tag IDs. If the property is absent, ToList receives null
            // and throws.
            List<JToken> temps = json["IDs"].ToList();
            User user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == token.UserId);
            // A user who cannot be found and an empty ID list both produce ParamsHasNull.
            if (user == null || temps.Count <= 0)
            {
                meta.ErrorCode = ErrorCode.ParamsHasNull.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParamsHasNull);
                response.Meta = meta; 
                return response;
            }

            // Tags are handled in array order. The loop stops at the first ID that is not found,
            // and tags deleted before that point stay deleted. For example, with IDs 3, 9 and 12,
            // where 9 does not belong to the user, 3 is deleted, an error is returned, and 12 is
            // left untouched.
            for (int i = 0; i < temps.Count; i++)
            {
                // Each array element must convert to an int; a non-numeric element makes Convert
                // throw.
                int tempId =Convert.ToInt32(temps[i]);
                // Matching on OwnerId as well as Id means a user can only delete their own tags.
                Tag temp = Ioc.Kernel.Get<ITagRepository>().First(a => a.Id == tempId && a.OwnerId == user.UserId);
                if (temp == null)
                {
                    meta.ErrorCode = ErrorCode.ParamsHasNull.GetHashCode().ToString();
                    meta.ErrorMsg = "无此标签，删除失败！";
                    response.Meta = meta; 
                    return response;
                }
                // Tags are removed one by one through the repository; the worker app deletes them
                // logically.
                Ioc.Kernel.Get<ITagRepository>().Delete(temp); // 目前工人app端施行逻辑删除
            }

            // Success is reported only after every listed tag has been deleted.
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            response.Meta = meta; 
            return response;
        }
        #endregion

        /// <summary>
        /// 更换标签排序
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public BaseResponse<object> OrderByTags(JObject json)
        {
            var meta = new Meta();
            var response = new BaseResponse<object>();


            // No verb attribute is present, so this action defaults to POST like the other actions
            // without one.
            var token = new Helper().VerifyToken(json["Token"]?.ToString(), ref meta);
            if (token == null)
            {
                response.Meta = meta;
                return response;
            }

            var user = Ioc.Kernel.Get<IUserRepository>().First(a => a.UserId == token.UserId);
            if (user == null)
            {
                response.Meta.ErrorCode = ErrorCode.ParamsHasNull.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParamsHasNull);
                return response;
            }
            // TagOrderByModel can be sent either as a JSON string or as an inline array. ToString
            // on an array token yields its JSON text, so both forms reach the deserializer as the
            // same text.
            var TagOrderByModelString = json["TagOrderByModel"]?.ToString();
            if (string.IsNullOrWhiteSpace(TagOrderByModelString))
            {
                response.Meta.ErrorCode = ErrorCode.ParamsHasNull.GetHashCode().ToString();
                response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ParamsHasNull);
                return response;
            }
            // The text must be a list of objects with Id and Sequence. For example,
            // [{"Id":5,"Sequence":1},{"Id":8,"Sequence":2}] gives tag 5 order 1 and tag 8 order 2.
            var TagOrderByModels =
                JsonConvert.DeserializeObject<List<Models.Tag.TagOrderByModel>>(TagOrderByModelString);
            // Each tag is updated and saved on its own, so tags processed before a failing entry
            // keep their new order.
            TagOrderByModels.ForEach(n =>
            {
                // The lookup is limited to the caller's own tags. An ID that does not match leaves
                // tag null, and the assignment below then throws.
                var tag = Ioc.Kernel.Get<ITagRepository>().First(item => item.Id == n.Id && item.OwnerId == user.UserId);
                // Sequence is copied into OrderBy as given. The values are not checked for gaps or
                // duplicates.
                tag.OrderBy = n.Sequence;
                Ioc.Kernel.Get<ITagRepository>().Save(tag);
            });
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            return response;
        }
        #region 工种单位
        /// <summary>
        /// 获取计价单位
        /// </summary>
        /// <returns>
        /// UOM(计算单位) Meta.ErrorCode 错误码
        /// Meta.ErrorMsg 错误消息
        /// </returns>      
        [System.Web.Http.HttpPost]
        [System.Web.Http.HttpGet]
        public BaseResponse<List<DomainModel.Aggregate.UOM>> GetPriceUnit(JObject obj)
        {
            // The action accepts both GET and POST. The obj parameter is not read, so a request
            // without a body works the same way.
            BaseResponse<List<DomainModel.Aggregate.UOM>> response = new BaseResponse<List<DomainModel.Aggregate.UOM>>();
            IQueryable<DomainModel.Aggregate.UOM> uoms = Ioc.Kernel.Get<IUOMRepository>().All;
            List<DomainModel.Aggregate.UOM> uomRes = new List<DomainModel.Aggregate.UOM>();
            // Enumerating the repository query loads every unit of measure.
            foreach (var item in uoms)
            {
                // Each entity is copied into a fresh UOM carrying only Id and UnitName, so any
                // other properties are left at their defaults in the response.
                uomRes.Add(
                    new DomainModel.Aggregate.UOM()
                    {
                        Id = item.Id,
                        UnitName = item.UnitName
                    }
                    );
            }
            response.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            response.Meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            response.Body = uomRes;
            return response;
        }

        #endregion
    }
}
