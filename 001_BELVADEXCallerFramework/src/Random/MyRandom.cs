/*
 * Random digit strings from one shared generator, locked because System.Random is not thread-safe.
 */
using System;
using System.Text;

namespace BELVADEX.Caller.Framework.Random
{
    /// <summary>
    /// 随机数
    /// </summary>
    public static class MyRandom
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// 指定长度的随机数字串
        /// </summary>
        public static string RandNum(int length)
        {
            StringBuilder sb = new StringBuilder();
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    sb.Append(random.Next(10));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 充值单号：时间（到毫秒）加4位随机数
        /// </summary>
        public static string GetRandomRechargeOrderNumber()
        {
            // 17 timestamp digits plus 4 random ones make a 21-character number, so two calls in
            // the same millisecond differ only by those 4 digits.
            return DateTime.Now.ToString("yyyyMMddHHmmssfff") + RandNum(4);
        }
    }
}
