/*
 * Shapes the list of a worker's withdrawal accounts. Each UserAccountInfoResponse describes one
 * bank card or Alipay account, and its UserAccountId is the value sent back when applying for a
 * withdrawal. UserAlipayAccount carries only an Alipay account and the name registered on it.
 */
using System.Collections.Generic;

namespace BELVADEX.Caller.WorkerApi.Models.Client
{
    /// <summary>
    /// 提现账号列表
    /// </summary>
    public class UserAccountInfoList
    {
        public UserAccountInfoList()
        {
            // The list starts empty so a user with no accounts gets [] instead of null.
            List = new List<UserAccountInfoResponse>();
        }

        public List<UserAccountInfoResponse> List { get; set; }
    }

    /// <summary>
    /// 提现账号
    /// </summary>
    public class UserAccountInfoResponse
    {
        /// <summary>账号 Id（提现申请的 UserAccountId）</summary>
        public string UserAccountId { get; set; }

        /// <summary>开户银行</summary>
        public string BankName { get; set; }

        /// <summary>账号</summary>
        public string UserAccount { get; set; }

        /// <summary>账号类型：支付宝/银行卡</summary>
        public string UserAccountType { get; set; }
    }

    /// <summary>
    /// 支付宝提现账号
    /// </summary>
    public class UserAlipayAccount
    {
        /// <summary>
        /// These property names keep their lower-case spelling, unlike the other models here.
        /// </summary>
        public string aliPayAccount { get; set; }

        public string aliPayRealname { get; set; }
    }
}
