/*
 * Generic holder that wraps one value under a Value property.
 */
namespace BELVADEX.Caller.Framework.Push
{
    /// <summary>
    /// 推送附加数据（序列化到推送内容中）
    /// </summary>
    public class PushTypeClass<T>
    {
        public PushTypeClass(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
