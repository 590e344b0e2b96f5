/*
 * Turns a longitude and latitude into an administrative division code by calling the Baidu Map
 * reverse geocoding service over HTTP. ReGeocoding builds the query from the configured AK and the
 * coordinates, downloads the JSON with WebClient and maps it onto ReGeocodingResult, whose
 * result.addressComponent.adcode carries the code. Any failure is logged through ErrorLog and
 * turns into a null result, so callers check for null first and then for status 0.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using BELVADEX.Caller.Framework.Log;

namespace BELVADEX.Caller.Framework.BD_API
{
    /// <summary>
    /// 百度地图 逆地理编码（坐标 → 行政区划）
    /// </summary>
    public static class GeocodingAPI
    {
        /// <summary>逆地理编码服务地址（appSettings BaiduMapUrl）</summary>
        private static string Url => ConfigurationManager.AppSettings["BaiduMapUrl"] ?? "http://api.map.baidu.com/reverse_geocoding/v3/";

        /// <summary>百度地图应用 AK（appSettings BaiduMapAK）</summary>
        private static string AK => ConfigurationManager.AppSettings["BaiduMapAK"];

        /// <summary>
        /// 根据经纬度查询地址；请求失败时返回 null
        /// </summary>
        /// <param name="lng">经度</param>
        /// <param name="lat">纬度</param>
        public static ReGeocodingResult ReGeocoding(string lng, string lat)
        {
            // The location is sent as lat,lng in bd09ll. A null AK or coordinate becomes an empty
            // value rather than an exception; for example, lng 116.4 and lat 39.9 give
            // location=39.9,116.4.
            string url = Url + "?ak=" + Uri.EscapeDataString(AK ?? "") + "&output=json&coordtype=bd09ll&location="
                + Uri.EscapeDataString(lat ?? "") + "," + Uri.EscapeDataString(lng ?? "");
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    // The reply is deserialized as it is, so a non-zero status still returns an
                    // object, and result may then be null.
                    return JsonConvert.DeserializeObject<ReGeocodingResult>(client.DownloadString(url));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Write("逆地理编码失败：" + url, ex);
                return null;
            }
        }
    }

    /// <summary>
    /// 逆地理编码结果
    /// </summary>
    public class ReGeocodingResult
    {
        /// <summary>状态：0 成功</summary>
        public int status { get; set; }

        public ReGeocodingAddress result { get; set; }
    }

    /// <summary>
    /// 逆地理编码地址
    /// </summary>
    public class ReGeocodingAddress
    {
        public addressComponent addressComponent { get; set; }
    }

    /// <summary>
    /// 行政区划
    /// </summary>
    public class addressComponent
    {
        /// <summary>行政区划代码（6 位）</summary>
        public string adcode { get; set; }
    }
}
