/*
 * Holds the fixed account settings for the mask-number call service and builds the two per-request
 * credentials from them. The account id, token, app id and version are constants, while the base
 * address and the default call limit come from appSettings with fallbacks. GetSigParameter and
 * GetAuthorization both format their timestamp as yyyyMMddHHmmss, so a caller must pass the same
 * DateTime to both for the two to agree, as RequestHelper does.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BELVADEX.Caller.Framework.Caller
{
    /// <summary>
    /// 小号服务器配置信息
    /// </summary>
    public static class CallConfig
    {
        /// <summary>
        /// 版本
        /// </summary>
        public static string SoftVersion
        {
            get
            {
                return "2016-01-01";
            }
        }

        /// <summary>
        /// 主账号
        /// </summary>
        public static string AccountSid
        {
            get
            {
                return "<ACCOUNT_SID>";
            }
        }

        /// <summary>
        /// 服务器环境
        /// </summary>
        public static string BaseUrl
        {
            // Uses the CallBaseUrl app setting when the key exists; only a missing key falls back
            // to the built-in address.
            get
            {
                // 固定不变
                return ConfigurationManager.AppSettings["CallBaseUrl"] ?? "https://api.33e9cloud.com";
            }
        }

        /// <summary>
        /// 主账号TOKEN
        /// </summary>
        public static string AuthToken
        {
            get
            {
                return "<AUTH_TOKEN>";
            }
        }

        /// <summary>
        /// 应用Id
        /// </summary>
        public static string AppId
        {
            get
            {
                return "<APP_ID>";
            }
        }

        /// <summary>
        /// 通话限时
        /// </summary>
        public static int DefaultTime
        {
            get
            {
                string t = System.Configuration.ConfigurationManager.AppSettings["CallDefaultTime"];
                // A missing or blank CallDefaultTime gives 300. Any other text goes through
                // Convert.ToInt32, which throws FormatException for non-numeric text and
                // OverflowException outside the int range.
                if (string.IsNullOrWhiteSpace(t)) return 300; else return Convert.ToInt32(t);
            }
        }

        /// <summary>
        /// 获取验证参数
        /// </summary>
        /// <param name="dataTime"></param>
        /// <returns></returns>
        public static string GetSigParameter(DateTime dataTime)
        {
            // The signature is account id + token + 14-digit timestamp, hashed with MD5. The
            // 16-byte digest becomes 32 uppercase hex characters.
            string sig = AccountSid + AuthToken + dataTime.ToString("yyyyMMddHHmmss");
            string result;
            using (MD5 md5Hash = MD5.Create())
            {
                // 转换成字符串，并取大写
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(sig));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    // Each byte gives two hex digits, uppercased, so 0x0a becomes "0A".
                    sBuilder.Append(data[i].ToString("x2").ToUpper());
                }
                result = sBuilder.ToString();
            }
            return result;
        }

        /// <summary>
        /// 获取授权信息
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string GetAuthorization(DateTime dateTime)
        {
            // The value is the UTF-8 bytes of "accountId:timestamp" in Base64, and it has no
            // token. The timestamp must match the one used for sig.
            string auth = AccountSid + ":" + dateTime.ToString("yyyyMMddHHmmss");
            string result = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
            return result;
        }
    }
}
