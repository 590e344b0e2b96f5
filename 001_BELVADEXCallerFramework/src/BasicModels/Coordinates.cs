/*
 * Latitude and longitude pair kept as strings, not parsed numbers.
 */
namespace BELVADEX.Caller.Framework.BasicModels
{
    /// <summary>
    /// 经纬度
    /// </summary>
    public class Coordinates
    {
        public string Latitude { get; set; }

        public string Longitude { get; set; }
    }
}
