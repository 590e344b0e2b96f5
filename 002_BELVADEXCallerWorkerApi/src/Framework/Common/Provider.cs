/*
 * Declares an empty class with a do-nothing constructor and no state.
 */
using System.Web;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    public class Provider
    {

        public Provider()
        {

        }
    }
}
