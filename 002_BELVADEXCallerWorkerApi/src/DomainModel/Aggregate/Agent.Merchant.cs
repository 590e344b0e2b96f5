namespace DomainModel.Aggregate
{
    public partial class Agent
    {
        /// <summary>代理区域</summary>
        public AgentAddress Address { get; set; } = new AgentAddress();
    }

    /// <summary>
    /// 代理商区域
    /// </summary>
    public class AgentAddress
    {
        /// <summary>行政区划码</summary>
        public int Code { get; set; }
    }
}
