namespace WebApiCommon.MethodExtension
{
    /// <summary>
    /// 可空金额的扩展方法
    /// </summary>
    public static class NullableMethodExtensions
    {
        /// <summary>
        /// 金额在 App 上的显示：两位小数，没有金额时为空
        /// </summary>
        public static string ToAppDisplay(this decimal? value)
        {
            return value.HasValue ? value.Value.ToAppDisplay() : "";
        }
    }
}
