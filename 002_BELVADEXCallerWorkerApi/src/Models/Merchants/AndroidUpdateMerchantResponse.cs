/*
 * Gives the merchant app's Android update data, read and trimmed from the five Merchant_APK_
 * appSettings keys each time an UpdateMerchantInfo is created. Every key must be present, because
 * a missing one yields null and Trim then throws, failing construction.
 */
using System;
using System.Configuration;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants
{
    /// <summary>
    /// 安卓版本更新返回数据
    /// </summary>
    public class AndroidUpdateMerchantResponse
    {

        public UpdateMerchantInfo UpdateInfo;

        public AndroidUpdateMerchantResponse()
        {
            UpdateInfo = new UpdateMerchantInfo();
        }
    }

    public class UpdateMerchantInfo
    {
        public string apk_version = ConfigurationManager.AppSettings["Merchant_APK_Version"].Trim();
        public string apk_path = ConfigurationManager.AppSettings["Merchant_APK_Path"].Trim();
        public string apk_md5 = ConfigurationManager.AppSettings["Merchant_APK_MD5"].Trim();
        public string apk_isforceupdate = ConfigurationManager.AppSettings["Merchant_APK_IsForceUpdate"].Trim();
        public string apk_size = ConfigurationManager.AppSettings["Merchant_APK_Size"].Trim();
    }
}
