/*
 * Gender values with Chinese names; 0 is the unknown value.
 */
namespace BELVADEX.Caller.Framework.BasicEnum
{
    /// <summary>
    /// 性别
    /// </summary>
    public enum GenderEnum
    {
        不明 = 0,
        男 = 1,
        女 = 2,
    }
}
