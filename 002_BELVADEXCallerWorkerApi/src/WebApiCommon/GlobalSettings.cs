using System.Configuration;

namespace WebApiCommon
{
    /// <summary>
    /// 站点设置
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>图片地址前缀：PictureHost 设置加上站点的 Upload 目录</summary>
        public static string ImgBaseUrl => ConfigurationManager.AppSettings["PictureHost"] + "/Upload/";
    }
}
