/*
 * Builds Android update data from appSettings. Each new UpdateInfo reads the five APK_ keys again
 * and trims them. Every key must exist, because a missing one yields null and Trim then throws
 * during construction.
 */
using System;
using System.Configuration;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 安卓版本更新返回数据
    /// </summary>
    public class AndroidUpdateResponse
    {

        public UpdateInfo UpdateInfo;

        public AndroidUpdateResponse()
        {
            UpdateInfo = new UpdateInfo();
        }
    }

    public class UpdateInfo
    {
        public string apk_version = ConfigurationManager.AppSettings["APK_Version"].Trim();
        public string apk_path = ConfigurationManager.AppSettings["APK_Path"].Trim();
        public string apk_md5 = ConfigurationManager.AppSettings["APK_MD5"].Trim();
        public string apk_isforceupdate = ConfigurationManager.AppSettings["APK_IsForceUpdate"].Trim();
        public string apk_size = ConfigurationManager.AppSettings["APK_Size"].Trim();
    }
}
