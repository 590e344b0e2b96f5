/*
 * Builds picture URL prefixes from the PictureHost app setting and a folder under /Upload. The
 * setting is read again on every property access. When it is missing, C# concatenation of null
 * gives just the relative path. The three Head properties share one folder, and the two Other
 * properties share another.
 */
using System.Configuration;

namespace WebApiCommon
{
    /// <summary>
    /// 图片地址：PictureHost 设置加上站点 Upload 目录下的文件夹
    /// </summary>
    public static class PicturePath
    {
        private static string Host => ConfigurationManager.AppSettings["PictureHost"];

        public static string HeadPicturePathFor1x1 => Host + "/Upload/Head/";

        public static string HeadThumbnailPicturePath1x1 => Host + "/Upload/Head/";

        public static string HeadPicturePathFor3x4 => Host + "/Upload/Head/";

        public static string OtherPicturePath => Host + "/Upload/Other/";

        public static string ThumbnailOtherPicturePath => Host + "/Upload/Other/";

        public static string ServicePicturePath => Host + "/Upload/Service/";
    }
}
