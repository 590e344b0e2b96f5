/*
 * Builds a two-level tree of service products and their service properties for a set of service
 * type ids, querying IServicePropertyRepository through the Ninject kernel with Entity Framework's
 * Include. Each top-level NewService is a product whose Children are its non-deleted properties
 * matching the ids. ServiceStr flattens that tree into one display string.
 */
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using DomainModel.Aggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Repository.NewService;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    public partial class NewServiceInfo
    {
        public NewServiceInfo()
        {
        }

        /// <summary>
        /// 工人开通的服务（未删除的）
        /// </summary>
        public NewServiceInfo(DomainModel.Aggregate.Worker worker) : this(worker.Services.Where(x => !x.IsDelete).Select(x => x.ServiceTypeId).ToList())
        {
        }

        public NewServiceInfo(List<int> serviceTypeIds)
        {
            // A null id list leaves Services null, while an empty list gives an empty Services.
            if (serviceTypeIds != null)
            {
                Services = new List<NewService>();

                // The query is deferred and is the base filter: non-deleted properties whose
                // ServiceTypeId is in the list.
                var query = DI.Ioc.Kernel.Get<IServicePropertyRepository>().All.Include(x=>x.ServiceProduct).Where(x => !x.IsDelete && serviceTypeIds.Contains(x.ServiceTypeId));
                var t = query.Where(x => x.ServiceProduct.IsDelete == false);
                // Grouping by product Id and Name lists each non-deleted product once.
                var serviceProuducts = t.GroupBy(x => new { Id = x.ServiceProduct.Id, Name = x.ServiceProduct.Name });
                foreach (var product in serviceProuducts)
                {
                    var services = new List<NewService>();
                    // For each product the base query runs again, filtered by Product_Id, to
                    // collect that product's properties as children.
                    foreach (var serviceProperty in query.Where(x => x.Product_Id == product.Key.Id))
                    {
                        services.Add(new NewService()
                        {
                            ServiceId = serviceProperty.Id.ToString(),
                            ServiceName = serviceProperty.Name.ToString()
                        });
                    }

                    Services.Add(new NewService() { ServiceId = product.Key.Id.ToString(), ServiceName = product.Key.Name, Children = services });
                }
            }


        }

        /// <summary>
        /// Example: product A with children x and y, then product B with no children, gives
        /// "A（x，y）；B；"; null or empty Services gives null.
        /// </summary>
        public string ServiceStr
        {
            get
            {
                if (Services == null || !Services.Any())
                {
                    return null;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in Services)
                    {
                        sb.Append(item.ServiceName);
                        if (item.Children != null && item.Children.Any())
                        {
                            sb.Append("（");
                            string childContent = string.Empty;
                            foreach (var subItem in item.Children)
                            {
                                childContent += subItem.ServiceName + "，";
                            }
                            // TrimEnd drops the full-width comma left after the last child.
                            sb.Append(childContent.TrimEnd('，'));
                            sb.Append("）");
                        }
                        sb.Append("；");
                    }
                    return sb.ToString();
                }


            }
        }

        public List<NewService> Services { get; set; }

    }

    public class NewService
    {
        public NewService()
        {
            // Children starts empty, so leaf entries carry an empty list instead of null.
            Children = new List<NewService>();
        }
        public string ServiceId { get; set; }

        public string ServiceName { get; set; }

        public List<NewService> Children { get; set; }

    }

}
