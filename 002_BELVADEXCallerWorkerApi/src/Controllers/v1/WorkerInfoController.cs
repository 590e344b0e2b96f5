/*
 * Exposes the worker-account HTTP actions as thin wrappers over one shared WorkerInfo object.
 * These cover authentication, login and logout, password setup and reset, profile and phone
 * changes, certification, photo uploads and deletions, and location and push-ID reporting. Each
 * action takes the posted JSON as the request, creates an empty Meta, and passes both to the
 * matching WorkerInfo method, with Meta passed by ref so that method can fill or replace it. The
 * final Meta and an optional body are then wrapped in a BaseResponse. Upload actions first buffer
 * a multipart body in memory and pass its JSON field together with the uploaded file contents.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Worker;
using BELVADEX.Caller.WorkerApi.Models.Client;
using BELVADEX.Caller.WorkerApi.Models.Worker;
using BELVADEX.Caller.WorkerApi.Models.UploadImg;
using System.Threading.Tasks;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    /// <summary>
    /// Web API creates a new controller instance for each request, so per-request data lives only
    /// in the locals of each action.
    /// </summary>
    public class WorkerInfoController : ApiController
    {
        /// <summary>
        /// Because this field is static, one WorkerInfo instance is shared by every request and
        /// every controller instance, so anything it keeps in its own fields is visible across
        /// concurrent calls.
        /// </summary>
        private static readonly WorkerInfo Workerinfo = new WorkerInfo();
        /// <summary>
        /// 身份认证
        /// </summary>
        /// <param name="obj">{}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<WorkerInfoResponse> Index(JObject obj)
        {
            // Assigning the JObject to dynamic makes the next WorkerInfo call bind at run time, so
            // an argument or return type mismatch shows up only when a request reaches this line.
            dynamic request = obj;
            Meta metaData = new Meta();
            // metaData is passed by ref, so it must be read after this call returns; a copy taken
            // earlier would miss any Meta that GetWorkerInfo assigns.
            WorkerInfoResponse body = Workerinfo.GetWorkerInfo(request, ref metaData);
            // The response is built only after the call so that it carries the Meta as left by the
            // worker method, alongside whatever body it returned.
            var response = new BaseResponse<WorkerInfoResponse>
            {
                Meta = metaData,
                Body = body
            };
            return response;
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="obj">{"UserID":"","Password":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<TokenResponse> Login(JObject obj)
        {
            dynamic request = obj;
            // Here the response is created before the call and filled afterwards, which gives the
            // same result because Meta is read only once Login has returned.
            var response = new BaseResponse<TokenResponse>();
            Meta metaData = new Meta();
            // The TokenResponse produced by Login becomes the response body unchanged.
            TokenResponse body = Workerinfo.Login(request, ref metaData);
            response.Meta = metaData;
            response.Body = body;
            return response;
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="obj">{}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> LoginOut(JObject obj)
        {
            dynamic request = obj;
            Meta metaData = new Meta();
            // The response body is null, so the client learns the logout outcome only from Meta.
            bool body = Workerinfo.LoginOut(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }
        
        /// <summary>
        /// 设置密码
        /// </summary>
        /// <param name="obj">{"UserID":"","Password":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> SetPwd(JObject obj)
        {
            dynamic request = obj;
            Meta metaData = new Meta();
            // Per the doc comment the request carries UserID and Password; any checks on them
            // happen inside SetPwd, and the client sees the outcome only through Meta.
            bool body = Workerinfo.SetPwd(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 校验重置密码
        /// </summary>
        /// <param name="obj">{"UserID":"","Code":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> CheckResetPwd(JObject obj)
        {
            dynamic request = obj;
            Meta metaData = new Meta();
            // Per the doc comment the request carries UserID and Code; the verification result
            // reaches the client only through Meta.
            bool body = Workerinfo.CheckResetPwd(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="obj">{"UserID":"","Password":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<TokenResponse> ResetPwd(JObject obj)
        {
            dynamic request = obj;
            Meta metaData = new Meta();
            // ResetPwd returns the token value itself, which is wrapped here in a new
            // TokenResponse, so the body object is always present even when Meta reports a failure
            // and the token is empty.
            TokenResponse body = new TokenResponse
            {
                Token = Workerinfo.ResetPwd(request, ref metaData)
            };
            var response = new BaseResponse<TokenResponse>
            {
                Meta = metaData,
                Body = body
            };
            return response;
        }
        
        /// <summary>
        /// 上传头像
        /// </summary>
        /// <param name="obj">{"UserID":""}</param>
        /// <param name="files">图像文件</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<ImgPathResponse>> SetPhoto()
        {

            // The provider buffers every part of the multipart body in memory, and its form fields
            // and file contents are filled only once ReadAsMultipartAsync completes, which is why
            // the await must come before they are read.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            // The form field named json_data must hold JSON text; it is parsed into a JObject that
            // is passed with its static type, so SetPhoto binds at compile time, unlike the
            // dynamic calls in the JSON actions.
            JObject request = JsonConvert.DeserializeObject<JObject>(provider.FormData["json_data"]);
            Meta metaData = new Meta();
            // SetPhoto receives the uploaded file contents and returns the stored image path,
            // which is returned to the client as ImgPath.
            var reuslt = Workerinfo.SetPhoto(request, ref metaData, provider.FileContents);
            ImgPathResponse path = new ImgPathResponse
            {
                ImgPath = reuslt
            };
            var response = new BaseResponse<ImgPathResponse>
            {
                Meta = metaData,
                Body = path
            };
            return response;

        }

        /// <summary>
        /// 上传生活照
        /// </summary>
        /// <param name="obj">{"UserID":""}</param>
        /// <param name="files">图像文件</param>
        /// <returns></returns>
        public async Task<BaseResponse<object>> UploadLifePictures()
        {
            // There is no HttpPost attribute here, but Web API's convention makes an action whose
            // name starts with no HTTP verb accept POST. The multipart steps match SetPhoto, and
            // only Meta reaches the client.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            JObject request = JsonConvert.DeserializeObject<JObject>(provider.FormData["json_data"]);
            Meta metaData = new Meta();
            var reuslt = Workerinfo.UploadLifePictures(request, ref metaData, provider.FileContents);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;

        }

        /// <summary>
        /// 上传工作照
        /// </summary>
        /// <param name="obj">{"UserID":""}</param>
        /// <param name="files">图像文件</param>
        /// <returns></returns>
        public async Task<BaseResponse<object>> UploadWorkPictures()
        {
            // This action follows the same multipart sequence as UploadLifePictures and differs
            // only in the WorkerInfo method it calls.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            JObject request = JsonConvert.DeserializeObject<JObject>(provider.FormData["json_data"]);
            Meta metaData = new Meta();
            var reuslt = Workerinfo.UploadWorkPictures(request, ref metaData, provider.FileContents);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;

        }

        /// <summary>
        /// 修改个人资料
        /// </summary>
        /// <param name="obj">{"UserID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> SetInfo(JObject obj)
        {
            // The profile fields to change travel in the same JSON object as UserID; the client
            // sees the outcome only through Meta.
            dynamic request = obj;
            Meta metaData = new Meta();
            bool result = Workerinfo.SetInfo(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 更改手机号
        /// </summary>
        /// <param name="obj">{"UserID":"","Code":"","NewTel":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> UpdatePhone(JObject obj)
        {
            // Per the doc comment the request carries UserID, Code and NewTel, so changing the
            // number depends on the code that UpdatePhone checks.
            dynamic request = obj;
            Meta metaData = new Meta();
            bool body = Workerinfo.UpdatePhone(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }
        
        /// <summary>
        /// 获取师傅已认证信息
        /// </summary>
        /// <param name="obj">{"UserID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<WorkerSystemCertificationResponse> GetCertificationInfo(JObject obj)
        {
            // The HttpPost attribute overrides the Get name prefix, so this action answers POST
            // and not GET.
            dynamic request = obj;
            Meta metaData = new Meta();
            WorkerSystemCertificationResponse body = Workerinfo.GetCertificationInfo(request, ref metaData);
            var response = new BaseResponse<WorkerSystemCertificationResponse>
            {
                Meta = metaData,
                Body = body
            };
            return response;
        }

        /// <summary>
        /// 获取师傅未认证信息
        /// </summary>
        /// <param name="obj">{"UserID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<WorkerSystemUnCertificationResponse> GetUnCertificationInfo(JObject obj)
        {
            // As with GetCertificationInfo, the attribute makes this Get-prefixed action
            // POST-only.
            dynamic request = obj;
            Meta metaData = new Meta();
            WorkerSystemUnCertificationResponse body = Workerinfo.GetUnCertificationInfo(request, ref metaData);
            var response = new BaseResponse<WorkerSystemUnCertificationResponse>
            {
                Meta = metaData,
                Body = body
            };
            return response;
        }

        /// <summary>
        /// 认证申请
        /// </summary>
        /// <param name="obj">json_data</param>
        /// <param name="files">图像文件</param>
        /// <returns></returns>
        public async Task<BaseResponse<object>> CertificationApply()
        {
            // The certification application arrives as multipart data, with the JSON in json_data
            // and the files alongside it. Without an attribute, the verb-less name makes this
            // action POST-only by convention.
            var provider = new MultipartFormDataMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);
            JObject request = JsonConvert.DeserializeObject<JObject>(provider.FormData["json_data"]);
            Meta metaData = new Meta();
            var reuslt = Workerinfo.CertificationApply(request, ref metaData, provider.FileContents);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;

        }

        /// <summary>
        /// 认证撤销
        /// </summary>
        /// <param name="obj">{"UserID":"","AID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> CertificationRepeal(JObject obj)
        {
            // Per the doc comment the request names the application to withdraw by AID together
            // with UserID.
            dynamic request = obj;
            Meta metaData = new Meta();
            bool body = Workerinfo.CertificationRepeal(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 上报地理位置
        /// </summary>
        /// <param name="obj">{"UserID":"","X":"","Y":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> UpdateLocation(JObject obj)
        {
            // Per the doc comment the coordinates X and Y arrive as JSON strings; UpdateLocation
            // handles their conversion.
            dynamic request = obj;
            Meta metaData = new Meta();
            bool body = Workerinfo.UpdateLocation(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 删除生活照
        /// </summary>
        /// <param name="obj">{"UserID":"","PID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> DelLifePicture(JObject obj)
        {
            dynamic request = obj;
            Meta metaData = new Meta();
            // No value from DelLifePicture is kept; the client sees the outcome only through Meta,
            // since the body is null.
            Workerinfo.DelLifePicture(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 删除工作照
        /// </summary>
        /// <param name="obj">{"UserID":"","PID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> DelWorkPicture(JObject obj)
        {
            dynamic request = obj;
            Meta metaData = new Meta();
            // This action mirrors DelLifePicture for work pictures; PID identifies the picture to
            // remove.
            Workerinfo.DelWorkPicture(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 上报推送ID
        /// </summary>
        /// <param name="obj">{"UserID":"","PushDeviceID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> UpdatePushDeviceID(JObject obj)
        {
            dynamic request = obj;
            Meta metaData = new Meta();
            // Per the doc comment PushDeviceID is reported together with UserID, and the outcome
            // reaches the client through Meta alone.
            Workerinfo.UpdatePushDeviceID(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }

        /// <summary>
        /// 清空推送ID
        /// </summary>
        /// <param name="obj">{"UserID":"","PushDeviceID":""}</param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> ClearPushDeviceID(JObject obj)
        {

            dynamic request = obj;
            Meta metaData = new Meta();
            // This action takes the same request shape as UpdatePushDeviceID, but the call clears
            // the stored ID.
            Workerinfo.ClearPushDeviceID(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }


        /// <summary>
        /// 校验密码
        /// </summary>
        /// <param name="obj">{"UserID":"","Password":""}</param>
        /// <returns></returns>
        public BaseResponse<object> CheckPassword(JObject obj)
        {
            // Without an attribute, the verb-less name makes this action POST-only by convention,
            // and whether the password matched is reported only through Meta.
            dynamic request = obj;
            Meta metaData = new Meta();
            Workerinfo.CheckPassword(request, ref metaData);
            var response = new BaseResponse<object>
            {
                Meta = metaData,
                Body = null
            };
            return response;
        }
    }
}
