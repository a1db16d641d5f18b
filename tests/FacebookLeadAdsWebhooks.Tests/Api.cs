using System.Net.Http;
using System.Web.Http;

namespace FacebookLeadAdsWebhooks.Tests
{
    /// <summary>The Web API configured by WebApiConfig.Register, as Application_Start does, served in memory.</summary>
    public static class Api
    {
        public static HttpClient Client()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new System.Uri("http://localhost/") };
        }
    }
}
