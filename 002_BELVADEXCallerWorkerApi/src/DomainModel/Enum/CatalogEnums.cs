using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 分享记录所有人类型
    /// </summary>
    public enum OwnerType
    {
        [Description("师傅分享")]
        workerShare = 1,
    }
}
