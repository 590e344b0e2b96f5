/*
 * Lists service types, each mapped to the same id and name under both the Type and the Service
 * property pairs.
 */
using DomainModel.Contract;
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    public class ServiceTypeResponse
    {  /// <summary>
       /// 构造方法
       /// </summary>
        public ServiceTypeResponse()
        {
            Services = new List<mServiceType>();
        }

        /// <summary>
        /// 服务类型
        /// </summary>
        public List<mServiceType> Services { get; set; }

    }

    public class mServiceType
    {
        public mServiceType()
        { }

        /// <summary>
        /// A null service type returns early and leaves all five properties null. Otherwise TypeId
        /// equals ServiceId and TypeName equals ServiceName, both taken from the one service type,
        /// and TypeLogo is an empty string.
        /// </summary>
        public mServiceType(IServiceType serviceType)
        {
            if (serviceType == null)
                return;

            ServiceId = serviceType.Id.ToString();
            ServiceName = serviceType.Name;
            TypeId = serviceType.Id.ToString();
            TypeLogo = "";
            TypeName = serviceType.Name;
        }

        /// <summary>
        /// 服务类型id
        /// </summary>
        public string TypeId { get; set; }

        /// <summary>
        /// 服务类型logo
        /// </summary>
        public string TypeLogo { get; set; }

        /// <summary>
        /// 服务类型名称
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// 服务id
        /// </summary>
        public string ServiceId { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>
        public string ServiceName { get; set; }
    }
}
