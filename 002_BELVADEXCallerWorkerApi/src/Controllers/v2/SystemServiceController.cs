/*
 * Web API v2 controller with three POST actions that list service types for the caller. Each
 * action resolves its repository from the Ninject kernel on every call, maps entities into
 * response models and wraps them in a BaseResponse whose Meta carries the success code. InfoList
 * filters by a parent id read from the JSON body. InfoListEx returns ordered root categories plus
 * a synthetic hot-recommendation group. HotList maps hot entries to their linked service types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;
using System.Web;
using WebApiCommon.ResponseBody;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.WorkerApi.Framework;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
	/// <summary>
	/// 系统服务, v2
	/// </summary>
	public class SystemServiceController : ApiController
	{
        private SystemService _systemService = new SystemService();

		
		/// <summary>
		/// 获取服务列表
		/// </summary>
		[HttpPost]
		public BaseResponse<ServiceTypeResponse> InfoList(JObject obj)
		{
		    // A missing, empty or whitespace ParentId yields 0, the root level; otherwise the
		    // token goes through Convert.ToInt32, so {"ParentId":"5"} gives 5 and a non-numeric
		    // value fails conversion.
		    int parentId = string.IsNullOrWhiteSpace(obj["ParentId"]?.ToString()) ? 00: Convert.ToInt32(obj["ParentId"]);   //父类Id

            var response = new ServiceTypeResponse();
		    var repository = Ioc.Kernel.Get<IServiceTypeRepository>();
		    // Records with Id <= 0 are excluded; deleted flags are not checked here, unlike
		    // InfoListEx.
		    var list = repository.Find(item => item.ParentId == parentId && item.Id > 0);
		    foreach (var one in list)
		        response.Services.Add(new mServiceType(one));
            return new BaseResponse<ServiceTypeResponse>
		    {
		        Meta =
		        {
                    ErrorCode = DomainModel.Enum.ErrorCode.Sucess.GetHashCode().ToString(),
                    ErrorMsg = DomainModel.Enum.ErrorCode.Sucess.GetDescriptionFromEnumValue()
		        },
		        Body =response
		    };

        }


        /// <summary>
        /// 获取服务列表Ex
        /// </summary>
        [HttpPost]
        public BaseResponse<mServiceTypeResponse> InfoListEx()
        {

            var response = new List<mServiceTypeEx>();
            var typeRepository = Ioc.Kernel.Get<IServiceTypeRepository>();
            // Fetched once and reused for both the root categories and the hot lookups below, so
            // hot entries can only resolve to non-deleted, non-merchant-custom types.
            var typeList = typeRepository.Find(a => a.Id > 0 && a.IsDelete == false && a.IsMerchantCustom == false);
            // Only roots (ParentId 0) become top-level entries, in ascending Seq order.
            foreach (var type in typeList.Where(a => a.ParentId == 0 && !a.IsDelete).OrderBy(a => a.Seq))
            {
                var typeObj = new mServiceTypeEx(type);
                response.Add(typeObj);
            }

            #region 热门推荐类型

            var hotRepository = Ioc.Kernel.Get<IHotServiceTypeRepository>();   //热门推荐
            var hotList = new List<mServiceTypeEx>();
            foreach (var one in hotRepository.Find(a => a.ServiceTypeId > 0))
            {
                var hotTypeById = typeList.FirstOrDefault(a => a.Id == one.ServiceTypeId && !a.IsDelete);
                // Hot entries whose type is absent from typeList (missing, deleted or
                // merchant-custom) are skipped silently.
                if (hotTypeById == null)
                    continue;
                var hotObj = new mServiceTypeEx(hotTypeById);
                hotList.Add(hotObj);
            }
            // Synthetic group with TypeId and ServiceId "0", appended after all root categories
            // even when hotList is empty.
            var hotModel = new mServiceTypeEx
            {
                TypeId = @"0",
                ServiceId = @"0",
                ServiceName = "热门推荐",
                TypeLogo = string.Empty,
                TypeName = "热门推荐",
                Children = hotList
            };
            response.Add(hotModel);

            #endregion

            // Meta here sets only ErrorCode, while the other two actions also fill ErrorMsg.
            return new BaseResponse<mServiceTypeResponse>
            {
                Meta = new Meta
                {
                    ErrorCode = DomainModel.Enum.ErrorCode.Sucess.GetHashCode().ToString()
                },
                Body = new mServiceTypeResponse
                {
                    Services = response
                }
            };
        }

        /// <summary>
	    /// 获取热门服务
	    /// </summary>
        [HttpPost]
		public BaseResponse<ServiceTypeResponse> HotList()
		{
		    var repository = Ioc.Kernel.Get<IHotServiceTypeRepository>();
		    var response = new ServiceTypeResponse();
		    // Unlike InfoListEx, the linked ServiceType is used as-is, with no deleted or
		    // merchant-custom check, in repository order.
		    var list = repository.Find(a => a.ServiceTypeId > 0);
		    foreach (var one in list)
		        response.Services.Add(new mServiceType(one.ServiceType));
            return new BaseResponse<ServiceTypeResponse>
		    {
		        Meta =
		        {
                    ErrorCode = DomainModel.Enum.ErrorCode.Sucess.GetHashCode().ToString(),
                    ErrorMsg = DomainModel.Enum.ErrorCode.Sucess.GetDescriptionFromEnumValue()
		        },
		        Body = response
		    };
		}
	}
}
