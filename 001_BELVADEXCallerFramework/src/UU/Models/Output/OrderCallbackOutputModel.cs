namespace BELVADEX.Caller.Framework.UU.Models.Output
{
    /// <summary>
    /// 订单回调输出模型
    /// </summary>
    public class OrderCallbackOutputModel : BaseOutputModel
    {
    }
}
