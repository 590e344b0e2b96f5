/****************************************************
 客户收藏
****************************************************/
namespace BELVADEX.Caller.WorkerApi.Framework.Client
{
    /// <summary>
    /// An empty class with no members, so it holds no state and no behavior.
    /// </summary>
    public class ClientFavorites
    {

    }
}
