/*
 * Values 1 and 2, with display text read through their Description attributes.
 */
using System.ComponentModel;

namespace BELVADEX.Caller.Framework.Token
{
    /// <summary>
    /// 商户端账号类型
    /// </summary>
    public enum AccountTypeEnum
    {
        [Description("商户")]
        Merchant = 1,
        [Description("商户员工")]
        Staff = 2,
    }
}
