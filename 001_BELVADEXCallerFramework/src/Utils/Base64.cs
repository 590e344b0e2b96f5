/*
 * Converts strings to and from Base64 through UTF-8 bytes, using one shared instance reached
 * through a static property.
 */
using System;
using System.Text;


namespace BELVADEX.Caller.Framework.Utils
{
    public class Base64
    {
        private static Base64 _instance= new Base64();

        /// <summary>
        /// 当前对象实例
        /// </summary>
        public static Base64 _
        {
            get { return Base64._instance; }
            // Replaces the shared instance for every later caller.
            set { Base64._instance = value; }
        }

        #region 编码
        public string Encode(string str)
        {
            // "ab" encodes to "YWI="; a null string throws.
            byte[] b = System.Text.Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(b);
        }
        #endregion

        #region 解码
        public string Decode(string str)
        {
            // Text that is not valid Base64 throws FormatException.
            byte[] b = Convert.FromBase64String(str);
            return System.Text.Encoding.UTF8.GetString(b);
        }
        #endregion
    }
}
