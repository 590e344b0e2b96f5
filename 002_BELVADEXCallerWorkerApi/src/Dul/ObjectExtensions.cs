namespace Dul
{
    /// <summary>
    /// 对象扩展
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// 新建一个 T 的实例
        /// </summary>
        public static T New<T>(this object source) where T : new()
        {
            return new T();
        }
    }
}
