/*
 * Pairs a device's push ID with its device type; PushSingle skips entries missing either and
 * routes by ID length.
 */
using BELVADEX.Caller.Framework.BasicEnum;

namespace BELVADEX.Caller.Framework.Push
{
    public class PushDevice
    {
        /// <summary>
        /// 推送类型
        /// </summary>
        public DeviceTypeEnum? PushType { set; get; }
        /// <summary>
        /// 推送设备ID
        /// </summary>
        public string PushDeviceId { set; get; }
    }
}
