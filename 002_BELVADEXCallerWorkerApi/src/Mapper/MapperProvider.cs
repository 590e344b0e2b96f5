/*
 * Maps objects between model types through one shared ObjectMapper instance. Map supports a single
 * pairing, a pagination of MerchantOrderRequest into a MerchantOrderListResponse, and throws
 * NotSupportedException for anything else.
 */
using System;
using System.Linq;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.WorkerApi.Models.Merchants.Orders;

namespace BELVADEX.Caller.WorkerApi.Mapper
{
    /// <summary>
    /// 对象映射
    /// </summary>
    public static class MapperProvider
    {
        public static ObjectMapper Mapper { get; } = new ObjectMapper();
    }

    /// <summary>
    /// 对象映射：旧版商户订单分页结果映射为订单列表
    /// </summary>
    public class ObjectMapper
    {
        public TDestination Map<TDestination>(object source)
        {
            // Both the source's runtime type and the requested type must match; any other
            // combination falls through to the exception.
            if (source is Pagination<MerchantOrderRequest> page && typeof(TDestination) == typeof(MerchantOrderListResponse))
            {
                var response = new MerchantOrderListResponse();
                // ServiceAddress1 prefers LinkAddress over Address, Service takes the first
                // service or null, and Worker is null when there is no Colleague. TotalPrice uses
                // "0.00", so 12.5 becomes "12.50".
                response.OrderList.AddRange(page.List.Select(x => new MerchantOrderResponse
                {
                    OrderId = x.ID.ToString(),
                    OrderCode = x.OrderNumber,
                    CreateTime = x.CreateTime.ConvertDateTime(),
                    OrderStatus = x.Status,
                    TotalPrice = x.Amount.ToString("0.00"),
                    Contact = x.ContactUser,
                    PhoneNumber = x.LinkPhone,
                    ServiceAddress1 = x.LinkAddress ?? x.Address,
                    ServiceAddress2 = x.BuildingName,
                    ServiceStartAt = x.ServiceTime?.ConvertDateTime(),
                    Service = x.OrderServices.FirstOrDefault(),
                    Notes = x.OrderNoteList.Select(n => n.Content).ToList(),
                    Worker = x.Colleague == null ? null : new MerchantWorkerInfoDetail { Name = x.Colleague }
                }));
                // The double cast through object is needed because the compiler cannot convert a
                // concrete type straight to the type parameter.
                return (TDestination)(object)response;
            }
            // With a null source, the message shows an empty type name.
            throw new NotSupportedException($"没有 {source?.GetType().Name} 到 {typeof(TDestination).Name} 的映射");
        }
    }
}
