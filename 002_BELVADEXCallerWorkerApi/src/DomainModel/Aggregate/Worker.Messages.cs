namespace DomainModel.Aggregate
{
    public partial class Worker
    {
        /// <summary>被呼叫次数</summary>
        public int CallCount { get; set; }

        /// <summary>被呼叫排名（超过的师傅比例，0-1）</summary>
        public double CalledTop { get; set; }
    }
}
