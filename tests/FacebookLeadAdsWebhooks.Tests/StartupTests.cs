/*
 * Checks the parts of the service that need no lead data. The subscription handshake echoes
 * hub.challenge as plain text only when hub.verify_token matches, and the health endpoint answers
 * 200. FilterConfig must register exactly one global filter, a HandleErrorAttribute.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Mvc;
using Xunit;

namespace FacebookLeadAdsWebhooks.Tests
{
    public class StartupTests
    {
        [Fact]
        public async Task VerificationAnswersTheChallengeOnlyForTheRightToken()
        {
            using (var client = Api.Client())
            {
                // With the matching token, the body must be the challenge value unchanged, "abc".
                var ok = await client.GetAsync("api/FBWeb/Get?hub.mode=subscribe&hub.verify_token=123456&hub.challenge=abc");
                Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
                Assert.Equal("text/plain", ok.Content.Headers.ContentType.MediaType);
                Assert.Equal("abc", await ok.Content.ReadAsStringAsync());

                // The same request with another verify token must give 403.
                var wrong = await client.GetAsync("api/FBWeb/Get?hub.mode=subscribe&hub.verify_token=654321&hub.challenge=abc");
                Assert.Equal(HttpStatusCode.Forbidden, wrong.StatusCode);
            }
        }

        [Fact]
        public async Task HealthCheckAnswersOk()
        {
            using (var client = Api.Client())
            {
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("api/Webhooks/Get")).StatusCode);
            }
        }

        [Fact]
        public void GlobalFiltersHandleErrors()
        {
            var filters = new GlobalFilterCollection();
            FilterConfig.RegisterGlobalFilters(filters);
            // Single throws unless exactly one filter was registered, so adding or removing a
            // global filter fails this test.
            Assert.IsType<HandleErrorAttribute>(filters.Single().Instance);
        }
    }
}
