namespace BELVADEX.Caller.Framework.Token
{
    /// <summary>
    /// 商户端账号的登录令牌：商户本人或商户的员工（骑士）
    /// </summary>
    public class AccountToken : IToken
    {
        /// <summary>
        /// token key 值
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 登录用户ID
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// 账号类型
        /// </summary>
        public AccountTypeEnum ExType { get; set; }

        /// <summary>
        /// 账号ID：商户为商户ID，员工为师傅ID
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// 所属商户的用户ID（商户本人即自己）
        /// </summary>
        public int ParentUserId { get; set; }
    }
}
