/*
 * Hashes a string's GBK bytes with MD5 and returns the 16-byte digest as 32 uppercase hex
 * characters, which the helper uses for request signatures.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BELVADEX.Caller.Framework.ShanSong
{
    /// <summary>
    /// MD5工具
    /// </summary>
    public class Md5Utils
    {
        /// <summary>
        /// MD5 加密
        /// </summary>
        public static string MD5(string inputStr)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] t = md5.ComputeHash(Encoding.GetEncoding("GBK").GetBytes(inputStr));
            StringBuilder sb = new StringBuilder();
            foreach (var b in t)
            {
                int i = b & 0xFF;
                // {0:X} drops a leading zero, so PadLeft restores it: byte 0x0A formats as "A" and
                // becomes "0A".
                sb.Append(string.Format("{0:X}", i).PadLeft(2, '0'));
            }
            return sb.ToString();
        }
    }
}
