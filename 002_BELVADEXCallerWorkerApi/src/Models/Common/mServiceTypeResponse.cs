/*
 * Builds a tree of service types for the response. Each mServiceTypeEx node wraps a domain
 * ServiceType, completes its logo into a full picture path, and starts with an empty Children list
 * that the caller fills to attach sub-types.
 */
using System.Collections.Generic;
using DomainModel.Aggregate;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 服务列表（含子类）
    /// </summary>
    public class mServiceTypeResponse
    {
        /// <summary>
        /// 服务类型
        /// </summary>
        public List<mServiceTypeEx> Services { get; set; }
    }

    /// <summary>
    /// 服务类型（含子类）
    /// </summary>
    public class mServiceTypeEx : mServiceType
    {
        /// <summary>
        /// This constructor leaves Children null; only the ServiceType constructor creates the
        /// list.
        /// </summary>
        public mServiceTypeEx()
        { }

        public mServiceTypeEx(ServiceType serviceType) : base(serviceType)
        {
            // A blank logo stays "" instead of becoming the bare folder path; otherwise the file
            // name is appended to ServicePicturePath, so "a.png" becomes ServicePicturePath +
            // "a.png".
            TypeLogo = string.IsNullOrEmpty(serviceType.Logo) ? "" : WebApiCommon.PicturePath.ServicePicturePath + serviceType.Logo;
            Children = new List<mServiceTypeEx>();
        }

        /// <summary>
        /// 子类
        /// </summary>
        public List<mServiceTypeEx> Children { get; set; }
    }
}
