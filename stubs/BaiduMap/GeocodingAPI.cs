// Stand-in for the Baidu Map reverse-geocoding API (BELVADEX.Caller.Framework.BD_API, which called api.map.baidu.com):
// answers from the request: the district whose centre is nearest to the given point, from a small table.
using System;
using System.Globalization;
using System.Linq;

namespace BELVADEX.Caller.Framework.BD_API
{
    public static class GeocodingAPI
    {
        private static readonly (string adcode, string province, string city, string district, double lng, double lat)[] Districts =
        {
            ("330102", "浙江省", "杭州市", "上城区", 120.1693, 30.2425),
            ("330106", "浙江省", "杭州市", "西湖区", 120.1301, 30.2595),
            ("330108", "浙江省", "杭州市", "滨江区", 120.2119, 30.2083),
            ("110101", "北京市", "北京市", "东城区", 116.4160, 39.9288),
            ("310101", "上海市", "上海市", "黄浦区", 121.4845, 31.2316),
            ("440305", "广东省", "深圳市", "南山区", 113.9304, 22.5333),
        };

        /// <summary>Reverse geocoding (lng, lat): status 0 and the nearest district, or status 1 when the point cannot be read.</summary>
        public static ReGeocodingResult ReGeocoding(string lng, string lat)
        {
            if (!double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) || !double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                return new ReGeocodingResult { status = 1 };
            var d = Districts.OrderBy(c => Math.Pow(c.lng - x, 2) + Math.Pow(c.lat - y, 2)).First();
            return new ReGeocodingResult
            {
                status = 0,
                result = new ReGeocodingAddress { addressComponent = new addressComponent { adcode = d.adcode, province = d.province, city = d.city, district = d.district } }
            };
        }
    }

    public class ReGeocodingResult
    {
        public int status { get; set; }
        public ReGeocodingAddress result { get; set; }
    }

    public class ReGeocodingAddress
    {
        public addressComponent addressComponent { get; set; }
    }

    public class addressComponent
    {
        public string adcode { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public string district { get; set; }
    }
}
