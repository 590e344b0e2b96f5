namespace DomainModel.Aggregate
{
    public partial class MobileDevice
    {
        /// <summary>推送设备号</summary>
        public string PushDeviceId { get; set; }
    }
}
