namespace BELVADEX.Caller.Framework.Token
{
    /// <summary>
    /// 登录令牌
    /// </summary>
    public interface IToken
    {
        /// <summary>
        /// token key 值
        /// </summary>
        string Key { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        int UserId { get; set; }
    }
}
