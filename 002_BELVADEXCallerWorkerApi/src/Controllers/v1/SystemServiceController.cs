/*
 * Serves two lists of service types from repositories resolved through Ninject: every service
 * type, and the ones marked hot. Both actions map each record into mServiceType and wrap the list
 * in a success response; neither reads request data.
 */
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using System.Net.Http;
using System.Web.Http;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;
using BELVADEX.Caller.Framework.Utils;
using WebApiCommon;
using BELVADEX.Caller.DI;
namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{ 
    /// <summary>
    /// 系统服务类型
    /// </summary>
    public class SystemServiceController : ApiController
    {
        private SystemService _systemService = new SystemService();

        /// <summary>
        /// 服务分类列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<ServiceTypeResponse> InfoList()
        {
            //获取所有服务类型
            var serviceType = DI.Ioc.Kernel.Get<DomainModel.Repository.IServiceTypeRepository>();
            var info = new ServiceTypeResponse();
            // The Id > 0 filter works as the select-all predicate, leaving out only rows whose id
            // is zero or negative.
            foreach (var a in serviceType.Find(t => t.Id > 0))
            {
                info.Services.Add(new mServiceType(a));
            }

            // Meta = { ... } is a nested initializer that sets properties on the Meta object
            // BaseResponse already holds, so BaseResponse must create Meta itself or this line
            // throws.
            return new BaseResponse<ServiceTypeResponse> { Meta = { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue() }, Body = info };
        }

        /// <summary>
        /// 热门分类服务
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<ServiceTypeResponse> HotList()
        {
            var serviceType = DI.Ioc.Kernel.Get<DomainModel.Repository.IHotServiceTypeRepository>();
            var info = new ServiceTypeResponse();
            // Each hot entry reaches its service type through the ServiceType property, and that
            // service type is mapped instead of the hot entry itself.
            foreach (var a in serviceType.Find(t => t.ServiceTypeId > 0))
            {
                info.Services.Add(new mServiceType(a.ServiceType));
            }

            return new BaseResponse<ServiceTypeResponse> { Meta = { ErrorCode = ((int)ErrorCode.Success).ToString(), ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue() }, Body = info };
        }
    }
}
