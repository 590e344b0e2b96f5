/*
 * Holds the Alipay gateway settings. The URL, app id, keys and encryption key come from
 * appSettings when the class is first used; signing, version, format and charset are fixed
 * constants.
 */
using System;
using System.Configuration;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Pay.Alipay.Builder
{
    public class AlipayConfig
    {
        //开放平台请求地址
        public static string ServerUrl = ConfigurationManager.AppSettings["Alipay_ServerUrl"].ToString();
        public static string AppId = ConfigurationManager.AppSettings["Alipay_AppId"].ToString();

        //应用（商户）私钥
        public static string MerchantPrivateKey = ConfigurationManager.AppSettings["Alipay_MerchantPrivateKey"].ToString();
        //支付宝公钥
        public static string AlipayPublicKey = ConfigurationManager.AppSettings["Alipay_AlipayPublicKey"].ToString();
        //接口内容加密密钥
		public static string EncyptKey = ConfigurationManager.AppSettings["Alipay_EncyptKey"].ToString();

        public const string SignType = "RSA2";
        public const string Version = "1.0";
        public const string Format = "json";
        public const string Charset = "utf-8";

        /// <summary>
        /// Declared as a null constant, so it never comes from configuration.
        /// </summary>
        public const string Pid = null;        
    }
}
