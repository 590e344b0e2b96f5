/*
 * Small helpers for the request IP, date text, MD5 hex digests and random digit strings.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using BELVADEX.Caller.Framework.Random;

namespace BELVADEX.Caller.Framework.Utils
{
    /// <summary>
    /// 通用工具
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// 客户端IP，不在请求中时为本机
        /// </summary>
        public static string GetIp()
        {
            // Outside a web request HttpContext.Current is null, so the loopback address is
            // returned.
            return HttpContext.Current?.Request.UserHostAddress ?? "127.0.0.1";
        }

        /// <summary>
        /// 时间格式化：yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string ConvertDateTime(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// MD5（UTF-8，32位小写）
        /// </summary>
        public static string MD5Encrypt(string str)
        {
            // MD5 gives 16 bytes, each written as two lowercase hex digits, so the result is
            // always 32 characters; a null input throws.
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 指定位数的随机数字串
        /// </summary>
        public static string GetRandNumber(int digits)
        {
            // Shares MyRandom's locked generator.
            return MyRandom.RandNum(digits);
        }
    }
}
