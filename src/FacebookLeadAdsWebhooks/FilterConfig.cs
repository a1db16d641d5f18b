/*
 * Adds HandleErrorAttribute to the global MVC filter collection, so it handles unhandled
 * exceptions thrown by MVC actions.
 */
using System.Web;
using System.Web.Mvc;

namespace FacebookLeadAdsWebhooks
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
