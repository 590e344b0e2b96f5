using System.Collections.Generic;
using System.Linq;

namespace DomainModel.Aggregate
{
    public partial class User
    {
        /// <summary>账户（按账户的 UserId 关联，每个用户一个）</summary>
        public List<Account> Accounts { get; set; } = new List<Account>();

        /// <summary>余额账户</summary>
        public Account Account => Accounts.FirstOrDefault();
    }
}
