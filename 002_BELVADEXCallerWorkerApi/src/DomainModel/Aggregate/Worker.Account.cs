/*
 * Adds an optional agent binding, a nullable AgentId with its Agent navigation, to both Worker and
 * the registration application, and gives the application the personal and login details submitted
 * with it.
 */
namespace DomainModel.Aggregate
{
    public partial class Worker
    {
        /// <summary>绑定的代理商（业务）</summary>
        public int? AgentId { get; set; }

        public Agent Agent { get; set; }
    }

    public partial class WorkerRegisterApplicationForms
    {
        /// <summary>登录密码（审核通过后建账号用）</summary>
        public string Password { get; set; }

        /// <summary>真实姓名</summary>
        public string Name { get; set; }

        /// <summary>身份证号</summary>
        public string IdentityCard { get; set; }

        /// <summary>邀请人手机号</summary>
        public string RecommendCode { get; set; }

        public int? AgentId { get; set; }

        public Agent Agent { get; set; }
    }
}
