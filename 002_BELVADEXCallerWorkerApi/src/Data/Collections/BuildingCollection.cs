namespace BELVADEX.Caller.Data.Collections
{
    /// <summary>
    /// 楼宇
    /// </summary>
    public class BuildingCollection
    {
        /// <summary>
        /// 楼宇；没有时为 null
        /// </summary>
        public Building GetBuildingByID(int? id)
        {
            return id == null ? null : new Repository<Building>().First(x => x.ID == id);
        }
    }

    /// <summary>
    /// 楼宇（订单服务地址所在）
    /// </summary>
    public class Building
    {
        public int ID { get; set; }

        public string Name { get; set; }
    }
}
