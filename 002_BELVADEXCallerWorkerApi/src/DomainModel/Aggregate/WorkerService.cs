namespace DomainModel.Aggregate
{
    /// <summary>
    /// 师傅提供的服务
    /// </summary>
    public class WorkerService
    {
        public int Id { get; set; }

        public int WorkerId { get; set; }

        public int ServiceTypeId { get; set; }

        public bool IsDelete { get; set; }
    }
}
