using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json;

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

        /// <summary>POSTs the body as JSON: a string as it is, anything else serialized.</summary>
        public static async Task<HttpResponseMessage> Post(string url, object body = null)
        {
            using (var client = Client())
            {
                var json = body as string ?? (body == null ? "" : JsonConvert.SerializeObject(body));
                return await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
            }
        }
    }
}
