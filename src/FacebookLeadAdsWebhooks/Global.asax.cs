/*
 * Runs once when the application starts and passes WebApiConfig.Register to the global Web API
 * configuration.
 */
using System.Web;
using System.Web.Http;

namespace FacebookLeadAdsWebhooks
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
             GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
