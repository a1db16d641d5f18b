/*
 * Configures Web API routing: attribute routes are mapped first, then a fallback route that reads
 * controller and action from the URL and lets the id segment be omitted.
 */
using System.Web.Http;

namespace FacebookLeadAdsWebhooks
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
