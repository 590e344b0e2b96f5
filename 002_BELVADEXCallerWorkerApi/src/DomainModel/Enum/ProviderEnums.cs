using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 点赞操作（与收藏的 Type 相同：1 点赞，2 取消）
    /// </summary>
    public enum PraiseType
    {
        [Description("点赞")]
        Raise = 1,
        [Description("取消点赞")]
        Cancel = 2,
    }

    /// <summary>
    /// 商户图片类型
    /// </summary>
    public enum MerchantPictureTypeEnum
    {
        [Description("门面照")]
        Facade = 1,
        [Description("内景照")]
        Internal = 2,
        [Description("服务项目照")]
        Service = 3,
    }
}
