/*
 * Exposes POST endpoints for sending a captcha, checking a token, an Android update response and a
 * service-type tree lookup. SendCaptcha logs suspicious user agents, hands the request to Helper,
 * then bumps per-IP and per-phone counters through RedisHelper. Both SendCaptcha and VerifyToken
 * pass a Meta by ref into Helper. GetServiceUnitEx walks the requested ids through two private
 * helpers that build ServiceUnit records from the service type, configuration, unit-of-measure and
 * default-price repositories.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using WebApiCommon;
using WebApiCommon.MethodExtension;
using DomainModel.Enum;
using DomainModel.Repository;
using BELVADEX.Caller.DI;
using Ninject;
using WebApiCommon.ResponseBody;
using DomainModel.Aggregate;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    public class HelperController : ApiController
    {
        /// <summary>
        /// These are format strings for the counter keys; the phone number or client IP fills the
        /// placeholder.
        /// </summary>
        private const string _sendCaptchaKeyPhone = "Captcha_Phone.{0}";
        private const string _sendCaptchaKeyIp = "Captcha_Ip.{0}";

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> SendCaptcha(JObject obj)
        {
            // The request is treated as dynamic so the Phone property can be read without a typed
            // model.
            dynamic phone = obj;
            //1 验证短信请求次数
            Meta meta = new Meta();

            //获得请求UserAgent,记录可疑调用
            var appid = "";
            try
            {
               // A missing UserAgent makes ToString throw; the empty catch leaves appid as "" so
               // none of the checks below match.
               appid = System.Web.HttpContext.Current.Request.UserAgent.ToString();
            }
            catch (Exception)
            {

            }
            // Matching agents are only logged, and the request still goes on to the send step.
            if (appid.Contains("Apache-HttpClient")
                ||
                appid.Contains("java")
                ||
                appid.Contains("Java"))
            {
                LoggerHelper.Monitor("UserAgent.Contains(Apache - HttpClient java ) return null");
                LoggerHelper.Monitor(appid);
            }
            // Helper fills meta through ref, and the counters below are written afterwards
            // whatever meta it produced.
            new Helper().SendCaptcha(phone, ref meta);


            //5 获得请求IP,记录调用次数
            var userIp = System.Web.HttpContext.Current.Request.UserHostAddress;
            var ipKey = string.Format(_sendCaptchaKeyIp, userIp);

            // The current count is read here and then written back as count plus one.
            var ipCount = RedisHelper.GetStringSync(ipKey, 7);

            int curTimes = 1;
            // A first request or an empty key stores 1, and a stored "4" becomes 5. If the stored
            // text is not numeric, TryParse sets curTimes to 0 and the 0 is written.
            if (!string.IsNullOrEmpty(ipCount) && int.TryParse(ipCount, out curTimes))
            {
                curTimes++;
            }

            //7 记录IP次数
            RedisHelper.InsertStringSync(ipKey, curTimes.ToString(), TimeSpan.FromDays(1), 7);

            //记录手机号次数
            var phoneKey = string.Format(_sendCaptchaKeyPhone, phone.Phone?.ToString());

            string phoneCount = RedisHelper.GetStringSync(phoneKey, 7);

            int phoneTimes = 1;
            if (!string.IsNullOrEmpty(phoneCount) && int.TryParse(phoneCount, out phoneTimes))
            {
                phoneTimes++;
            }

            // The phone counter uses the same one-day span as the IP counter.
            RedisHelper.InsertStringSync(phoneKey, phoneTimes.ToString(), TimeSpan.FromDays(1), 7);


            return new BaseResponse<object>
            {
                Meta = meta,
                Body = null,
            };
        }

        /// <summary>
        /// 验证token
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> VerifyToken(JObject obj)
        {
            BaseResponse<object> dic = new BaseResponse<object>();
            Meta _meta = new Meta();
            // A missing Token passes null. Whatever Helper writes into _meta is not returned,
            // because the response meta is rebuilt below.
            IToken tokenInfo = new Helper().VerifyToken(obj["Token"]?.ToString(), ref _meta);
            if (tokenInfo == null)
            {
                // ErrorCode is the enum's GetHashCode rendered as a string, and ErrorMsg is its
                // description from EnumHelper.
                dic.Meta = new Meta
                {
                    ErrorCode = ErrorCode.Fail.GetHashCode().ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Fail)
                };

                return dic;
            }
            dic.Meta = new Meta()
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };

            // The user id goes back as a string inside an anonymous object.
            dic.Body = new { UserId = tokenInfo.UserId.ToString() };

            return dic;
        }

        [HttpPost]
        public BaseResponse<AndroidUpdateResponse> AndroidUpdate(JObject obj)
        {
            // The request body is not read, so every call gets Success with a default-constructed
            // AndroidUpdateResponse.
            dynamic requestBody = obj;
            Meta _meta = new Meta();
            _meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            _meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            var response = new AndroidUpdateResponse()
            {
            };
            var result = new BaseResponse<AndroidUpdateResponse>();
            result.Meta = _meta;
            result.Body = response;
            return result;
        }

        [HttpPost]
        public BaseResponse<ServiceUnitResponse> GetServiceUnitEx(JObject obj)
        {
            dynamic requestBody = obj;
            Meta _meta = new Meta();
            _meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            _meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            // requestBody.ServiceIds is dynamic, so the call binds at run time and needs a JSON
            // array; the cast restores the static list type.
            var serviceUnits = (List<ServiceUnit>)GetServiceUnitsByIds(requestBody.ServiceIds);
            var result = new BaseResponse<ServiceUnitResponse>();
            result.Meta = _meta;
            result.Body = new ServiceUnitResponse()
            {
                ServiceUnitList = serviceUnits
            };
            return result;
        }


        #region private method
        /// <summary>
        /// Builds one node per usable requested id with its direct children attached; grandchildren
        /// are not loaded, and ids whose config lookup returns null are dropped. Example: for
        /// ["5","abc"], "abc" parses to 0, which GetServiceUnitConfig rejects, so at most one node
        /// comes back.
        /// </summary>
        private List<ServiceUnit> GetServiceUnitsByIds(JArray serviceIds)
        {
            List<ServiceUnit> serviceUnids = new List<ServiceUnit>();
            ServiceUnit cuDataEx;
            foreach (var _serviceId in serviceIds)
            {
                int _id = 0;
                // A failed parse leaves _id at 0.
                int.TryParse(_serviceId.ToString(), out _id);
                cuDataEx = GetServiceUnitConfig(_id);
                if (cuDataEx == null)
                    continue;
                // Children are the non-deleted service types whose ParentId is this id.
                var childCuIds = Ioc.Kernel.Get<IServiceTypeRepository>().Find(s => s.ParentId == _id && !s.IsDelete);
                if (childCuIds != null)
                {
                    foreach (var childCu in childCuIds)
                    {
                        var childCuDataEx = GetServiceUnitConfig(childCu.Id);
                        if (childCuDataEx == null)
                            continue;
                        // Children stays null when no child yields a config.
                        if (cuDataEx.Children == null)
                            cuDataEx.Children = new List<ServiceUnit>();
                        cuDataEx.Children.Add(childCuDataEx);
                    }
                }
                serviceUnids.Add(cuDataEx);
            }

            return serviceUnids;
        }

        private ServiceUnit GetServiceUnitConfig(int svcId)
        {
            // Id 0 marks an unparsable or absent id.
            if (svcId == 0)
                return null;
            ServiceUnit cuData = new ServiceUnit();
            var svc = Ioc.Kernel.Get<IServiceTypeRepository>().First(sc => sc.Id == svcId && !sc.IsDelete);
            if (svc == null)
                return null;
            cuData.ServiceId = svc.Id.ToString();
            cuData.ServiceName = svc.Name;
            //计价方式
            var cuSvcConfig = Ioc.Kernel.Get<IServiceConfigurationRepository>().First(c => c.ServiceTypeId == svc.Id);
            // A missing configuration or price type gives "0".
            cuData.PriceType = cuSvcConfig != null && cuSvcConfig.PriceType != null ? cuSvcConfig.PriceType.ToString() : "0";
            //计价单位
            var priceUnit = cuSvcConfig?.PriceUnit;
            // The unit is matched by comparing the unit id's text with PriceUnit, and no match
            // leaves Unit null.
            cuData.Unit = Ioc.Kernel.Get<IUOMRepository>().All.FirstOrDefault(x => x.Id.ToString() == priceUnit)?.UnitName;
            //计价单位-- xx/千克 xx/100平方米
            cuData.UnitNumber = cuSvcConfig?.PriceUnit;
            //起止价格
            var cuSvcDefaultPrice = Ioc.Kernel.Get<IServiceDeafaultPriceRepository>().First(sd => sd.ServiceTypeId == svc.Id && sd.CityCode == 0);
            // When there is no default price row, both prices are left null.
            cuData.MaxPrice = cuSvcDefaultPrice != null ? cuSvcDefaultPrice.MaxPrice.ToAppDisplay() : null;
            cuData.MinPrice = cuSvcDefaultPrice != null ? cuSvcDefaultPrice.MinPrice.ToAppDisplay() : null;

            return cuData;
        }
        #endregion
    }
}
