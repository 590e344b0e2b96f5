namespace DomainModel.Aggregate
{
    /// <summary>
    /// 师傅
    /// </summary>
    public class Worker
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsDelete { get; set; }
    }
}
