using System;

namespace BELVADEX.Caller.Framework.Token
{
    /// <summary>
    /// token存储接口
    /// </summary>
    public interface ITokenRepository
    {
        /// <summary>
        /// 查找 token，不存在或已过期时返回 null
        /// </summary>
        IToken First(string key);

        /// <summary>
        /// 查找第三方应用 token
        /// </summary>
        IToken FirstAppToken(string key);

        /// <summary>
        /// 添加 token
        /// </summary>
        void Add(IToken token);

        /// <summary>
        /// 添加 WAP token
        /// </summary>
        void WapAdd(IToken token);

        /// <summary>
        /// 添加第三方应用 token
        /// </summary>
        void OpenAppAdd(IToken token, DateTime StartTime, DateTime endTime);

        /// <summary>
        /// 更新 token
        /// </summary>
        void Update(IToken token);

        /// <summary>
        /// 删除 token（退出登录）
        /// </summary>
        void Delete(string key);
    }
}
