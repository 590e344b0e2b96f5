using System.Linq;
using DomainModel.Repository;
using Ninject;

namespace DomainModel.Aggregate
{
    public partial class Client
    {
        /// <summary>客户的登录账号（推送设备在账号上）</summary>
        public User Logon => BELVADEX.Caller.DI.Ioc.Kernel.Get<IUserRepository>().First(x => x.UserId == UserId);
    }
}
