/*
 * Adds the MVC HandleErrorAttribute to the global filter list during application start-up.
 */
using System.Web;
using System.Web.Mvc;

namespace BELVADEX.Caller.WorkerApi
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
