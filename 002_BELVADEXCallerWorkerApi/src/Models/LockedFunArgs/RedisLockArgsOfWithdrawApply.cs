/*
 * Holds, as public mutable fields, user and account ids, a decimal withdrawal amount and two
 * Alipay strings.
 */
namespace BELVADEX.Caller.WorkerApi.Models.LockedFunArgs
{
    public class RedisLockArgsOfWithdrawApply
    {
        public int userId;

        public int userAccountId;

        public decimal withdrawAmount;

        public string aliPayAccount;

        public string aliPayRealname;

        /// <summary>
        /// Defaults to false, so the flag is off unless set.
        /// </summary>
        public bool autoAlipay = false;
    }
}
