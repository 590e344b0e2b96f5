// Stand-in for the legacy Alipay mobile-pay kit (Config, Submit, Notify of Common.Alipay): builds the signed order
// string the app hands to Alipay, and checks a payment notice's MD5 sign (the notify_id check with the Alipay
// gateway is taken as passed). Settings: Alipay_Partner, Alipay_SellerId, Alipay_Key, Alipay_NotifyUrl, Alipay_ShowUrl.
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using Stubs;

namespace BELVADEX.Caller.WorkerApi.Common.Alipay
{
    public static class Config
    {
        public static string Partner => ConfigurationManager.AppSettings["Alipay_Partner"];
        public static string Seller_id => ConfigurationManager.AppSettings["Alipay_SellerId"];
        public static string Key => ConfigurationManager.AppSettings["Alipay_Key"];
        public static string NotifyUrl => ConfigurationManager.AppSettings["Alipay_NotifyUrl"];
        public static string Show_url => ConfigurationManager.AppSettings["Alipay_ShowUrl"];
        public static string Input_charset => "utf-8";
        public static string Service => "mobile.securitypay.pay";
        public static string Payment_type => "1";
        public static string It_b_pay => "30m";
        public static string Sign_type => "MD5";
    }

    public static class Submit
    {
        /// <summary>The order string for the app: parameters k="v" joined by &amp;, then sign and sign_type.</summary>
        public static string BuildRequestParaToString(SortedDictionary<string, string> sParaTemp, Encoding code)
        {
            var para = sParaTemp.Where(x => !string.IsNullOrEmpty(x.Value)).ToDictionary(x => x.Key, x => x.Value);
            string sign = PayStandIn.AlipaySign(para, Config.Key);
            return string.Join("&", para.OrderBy(x => x.Key, System.StringComparer.Ordinal).Select(x => x.Key + "=\"" + x.Value + "\""))
                + "&sign=\"" + HttpUtility.UrlEncode(sign, code) + "\"&sign_type=\"" + Config.Sign_type + "\"";
        }
    }

    public class Notify
    {
        /// <summary>A notice is genuine when it carries a notify_id and its MD5 sign matches.</summary>
        public bool Verify(SortedDictionary<string, string> inputPara, string notify_id, string sign)
        {
            return !string.IsNullOrEmpty(notify_id) && !string.IsNullOrEmpty(sign)
                && string.Equals(PayStandIn.AlipaySign(inputPara, Config.Key), sign, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
