using System;

namespace BELVADEX.Caller.Framework.Token
{
    /// <summary>
    /// Token
    /// </summary>
    public class Token : IToken
    {
        /// <summary>
        /// token key 值
        /// </summary>
        public string Key
        {
            // Cache key of the token hash. Its WAP_ prefix and length pick the database in
            // TokenRepository.First.
            get;
            set;
        }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserId
        {
            get;
            set;
        }
        /// <summary>
        /// token 创建时间
        /// </summary>
        public DateTime CreatTime
        {
            get;
            set;
        }
        /// <summary>
        /// 接单时间
        /// </summary>
        public DateTime StartTime
        {
            // StartTime and EndTime are filled only by FirstAppToken.
            get;
            set;
        }
        /// <summary>
        /// 收单结束时间
        /// </summary>
        public DateTime EndTime
        {
            get;
            set;
        }
    }
}
