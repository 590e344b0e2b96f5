/*
 * Reads a whole file into a byte array by copying its stream into memory. Both streams are
 * disposed by the using blocks, and a missing path throws from OpenRead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace BELVADEX.Caller.Framework
{
    /// <summary>
    /// IO 工具包
    /// </summary>
    public static class IOHelper
    {
        /// <summary>
        /// 将文件转为字节数组
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public static byte[] File2ByteArray(string fileUrl)
        {
            using (FileStream fs = new FileInfo(fileUrl).OpenRead())
            {
                using (MemoryStream stream2 = new MemoryStream())
                {
                    fs.CopyTo(stream2);
                    return stream2.ToArray();
                }
            }
        }
    }
}
