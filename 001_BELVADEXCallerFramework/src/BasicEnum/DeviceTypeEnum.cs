/*
 * Device types used for push, numbered with gaps. The H5 entries and the three platform values
 * carry display text, while Apple1 to Apple10 have none, so EnumHelper shows their names.
 */
using System.ComponentModel;

namespace BELVADEX.Caller.Framework.BasicEnum
{
    /// <summary>
    /// 推送设备类型
    /// </summary>
    public enum DeviceTypeEnum
    {
        [Description("安卓")]
        ANDROID = 0,
        [Description("IOS")]
        IOS = 3,
        [Description("其他")]
        Other = 99,
        [Description("H5(KDSM)")]
        KDSM_H5 = 211,
        [Description("H5(CCJZ)")]
        CCJZ_H5 = 212,
        Apple1 = 1001,
        Apple2 = 1002,
        Apple3 = 1003,
        Apple4 = 1004,
        Apple5 = 1005,
        Apple6 = 1006,
        Apple7 = 1007,
        Apple8 = 1008,
        Apple9 = 1009,
        Apple10 = 1010,
    }
}
