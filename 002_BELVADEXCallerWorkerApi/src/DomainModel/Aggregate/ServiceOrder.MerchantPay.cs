/*
 * Exposes an order's two one-time address lines as a JSON-serialized AddressInfo, and reads such
 * JSON back.
 */
using Newtonsoft.Json;

namespace DomainModel.Aggregate.OrderAggregate
{
    public partial class ServiceOrder
    {
        /// <summary>服务地址（JSON：道路 Address、门牌 Detail）</summary>
        public string AddressInfo => JsonConvert.SerializeObject(new Aggregate.AddressInfo { Address = ServiceAddress1_OneTime, Detail = ServiceAddress2_OneTime });
    }
}

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 订单的服务地址
    /// </summary>
    public class AddressInfo
    {
        /// <summary>道路</summary>
        public string Address { get; set; }

        /// <summary>门牌、楼层房号</summary>
        public string Detail { get; set; }

        /// <summary>
        /// 读取订单的地址信息，空时为 null
        /// </summary>
        public static AddressInfo Parse(string addressInfo)
        {
            // Blank or whitespace input yields null without reaching Json.NET. Otherwise, fields
            // missing from the JSON stay null.
            return string.IsNullOrWhiteSpace(addressInfo) ? null : JsonConvert.DeserializeObject<AddressInfo>(addressInfo);
        }
    }
}
