// Stand-in for the Baidu Map reverse geocoding API (api.map.baidu.com/reverse_geocoding/v3/): answers the
// district of the nearest city centre in a small table; a missing or non-numeric location gets status 2.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class BaiduMapStandIn
    {
        private class Centre
        {
            public string Province, City, District, AdCode;
            public double Lng, Lat;
        }

        private static readonly Centre[] Centres =
        {
            new Centre { Province = "北京市", City = "北京市", District = "东城区", AdCode = "110101", Lng = 116.4160, Lat = 39.9288 },
            new Centre { Province = "上海市", City = "上海市", District = "黄浦区", AdCode = "310101", Lng = 121.4903, Lat = 31.2222 },
            new Centre { Province = "浙江省", City = "杭州市", District = "西湖区", AdCode = "330106", Lng = 120.1300, Lat = 30.2595 },
            new Centre { Province = "江苏省", City = "南京市", District = "玄武区", AdCode = "320102", Lng = 118.7978, Lat = 32.0489 },
            new Centre { Province = "广东省", City = "广州市", District = "越秀区", AdCode = "440104", Lng = 113.2732, Lat = 23.1357 },
            new Centre { Province = "广东省", City = "深圳市", District = "福田区", AdCode = "440304", Lng = 114.0611, Lat = 22.5283 },
            new Centre { Province = "湖北省", City = "武汉市", District = "江岸区", AdCode = "420102", Lng = 114.3054, Lat = 30.6007 },
            new Centre { Province = "四川省", City = "成都市", District = "锦江区", AdCode = "510104", Lng = 104.0834, Lat = 30.6567 },
        };

        /// <summary>Answers a reverse geocoding request (query: location=lat,lng).</summary>
        public string Handle(NameValueCollection query)
        {
            var parts = (query["location"] ?? "").Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng))
            {
                return new JObject { ["status"] = 2, ["message"] = "Parameter Invalid" }.ToString();
            }
            var c = Centres.OrderBy(x => StandInServer.Distance(lat, lng, x.Lat, x.Lng)).First();
            return new JObject
            {
                ["status"] = 0,
                ["result"] = new JObject
                {
                    ["location"] = new JObject { ["lng"] = lng, ["lat"] = lat },
                    ["formatted_address"] = c.Province + c.City + c.District,
                    ["addressComponent"] = new JObject
                    {
                        ["country"] = "中国",
                        ["province"] = c.Province,
                        ["city"] = c.City,
                        ["district"] = c.District,
                        ["adcode"] = c.AdCode,
                    },
                },
            }.ToString();
        }
    }
}
