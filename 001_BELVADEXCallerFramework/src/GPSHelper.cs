/*
 * Computes the great-circle distance in kilometres between two points with the haversine formula.
 * The Coordinates and string overloads only convert their four values to double and pass them to
 * the double overload, so all three give the same rounded result.
 */
using System;

namespace BELVADEX.Caller.Framework
{
    public class GPSHelper
    {
        public static double GetDistance(BELVADEX.Caller.Framework.BasicModels.Coordinates c1, BELVADEX.Caller.Framework.BasicModels.Coordinates c2)
        {
            double lat1 = Convert.ToDouble(c1.Latitude);//纬度
            double lng1 = Convert.ToDouble(c1.Longitude);//经度
            double lat2 = Convert.ToDouble(c2.Latitude);//纬度
            double lng2 = Convert.ToDouble(c2.Longitude);//经度
            return GPSHelper.GetDistance(lat1, lng1, lat2, lng2);
        }
        /// <summary>
        /// 根据两个位置的经纬度，来计算两地的距离（单位为KM）
        /// </summary>
        /// <param name="lat1">第一点纬度</param>
        /// <param name="lng1">第一点经度</param>
        /// <param name="lat2">第二点纬度</param>
        /// <param name="lng2">第二点经度</param>
        /// <returns></returns>
        public static double GetDistance(double lat1, double lng1, double lat2, double lng2)
        {
            double radLat1 = lat1 * Math.PI / 180.0;
            double radLat2 = lat2 * Math.PI / 180.0;
            double a = radLat1 - radLat2;
            double b = lng1 * Math.PI / 180.0 - lng2 * Math.PI / 180.0;
            // This is the haversine formula, where a and b are the latitude and longitude
            // differences in radians. The Asin term is the central angle, for example 0 for
            // identical points.
            double result = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin(a / 2), 2) + Math.Cos(radLat1) * Math.Cos(radLat2) * Math.Pow(Math.Sin(b / 2), 2)));
            // Scales by 6378.137, the Earth's equatorial radius in km, which turns the angle into
            // kilometres.
            result = result * 6378.137;
            // Keeps four decimals: 12.345678 becomes 123456.78, rounds to 123457, and returns
            // 12.3457. Math.Round uses banker's rounding at exact halves.
            return Math.Round(result * 10000) / 10000;
        }
        /// <summary>
        /// 根据两个位置的经纬度，来计算两地的距离（单位为KM）
        /// 参数为String类型
        /// </summary>
        /// <param name="slat1">第一点纬度</param>
        /// <param name="slng1">第一点经度</param>
        /// <param name="slat2">第二点纬度</param>
        /// <param name="slng2">第二点经度</param>
        /// <returns></returns>
        public static double GetDistance(string slat1, string slng1, string slat2, string slng2)
        {
            double lat1 = Convert.ToDouble(slat1);
            double lng1 = Convert.ToDouble(slng1);
            double lat2 = Convert.ToDouble(slat2);
            double lng2 = Convert.ToDouble(slng2);
            return GPSHelper.GetDistance(lat1, lng1, lat2, lng2);
        }
    }
}
