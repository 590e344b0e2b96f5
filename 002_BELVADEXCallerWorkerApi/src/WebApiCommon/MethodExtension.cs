namespace WebApiCommon.MethodExtension
{
    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class MethodExtensions
    {
        /// <summary>
        /// 金额在 App 上的显示：两位小数
        /// </summary>
        public static string ToAppDisplay(this decimal value)
        {
            return value.ToString("0.00");
        }
    }
}
