/*
 * Summarizes a merchant's service list as the first entry's service type id plus the service type
 * names of all entries, in list order.
 */
using DomainModel.Aggregate;
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Business
{
    public class BusinessService
    {
        public BusinessService ()
        { }

        /// <summary>
        /// Null input leaves DefaultServiceId 0 and ServiceTypeList null. An empty list leaves
        /// DefaultServiceId 0 but gives an empty ServiceTypeList.
        /// </summary>
        public BusinessService (List<MerchantService> service)
        {
            if (service == null)
                return;
            if (service.Count > 0)
            {
                DefaultServiceId = service[0].ServiceTypeId;
            }
            ServiceTypeList = new List<string>();
            foreach (MerchantService item in service)
            {
                ServiceTypeList.Add(item.ServiceType.Name);
            }
        }

        public int DefaultServiceId
        { get; set; }

        public List<string> ServiceTypeList
        { get; set; }
    }
 
}
