using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FacebookLeadAdsWebhooks.Tests
{
    [Collection("stand-ins")]
    public class MessagingTests
    {
        private readonly StandIns standIns;

        public MessagingTests(StandIns standIns) { this.standIns = standIns; }

        private static object Webhook(string leadgenId)
        {
            // Serializes to a page notification with one entry holding one leadgen change; only
            // leadgen_id varies between calls, while the entry id and page_id stay equal.
            return new { @object = "page", entry = new[] { new { id = "5501", time = 1733040000, changes = new[] { new { field = "leadgen", value = new { leadgen_id = leadgenId, form_id = "904512377", page_id = "5501" } } } } } };
        }

        /// <summary>POSTs the webhook as Facebook does, signed with the app secret in X-Hub-Signature-256.</summary>
        private static async Task<HttpResponseMessage> PostSigned(object webhook)
        {
            // This exact string is both sent and hashed; serializing again for either step could
            // change the bytes and break the signature match.
            var json = JsonConvert.SerializeObject(webhook);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("yourappsecret")))
            using (var client = Api.Client())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "api/FBWeb/Post") { Content = new StringContent(json, Encoding.UTF8, "application/json") };
                // BitConverter yields a digest like "AB-0F-...", which becomes "ab0f..." after the
                // hyphens are dropped and the case is lowered, then gets the "sha256=" prefix.
                request.Headers.Add("X-Hub-Signature-256", "sha256=" + BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(json))).Replace("-", "").ToLowerInvariant());
                return await client.SendAsync(request);
            }
        }

        [Fact]
        public async Task LeadNotificationAnswersTheLeadAfterTheTokenExchange()
        {
            var response = await PostSigned(Webhook("1207459915"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var lead = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("1207459915", (string)lead["lead_id"]);
            Assert.NotEqual("N/A", (string)lead["created_time"]);
            Assert.Equal("Priya Nair", (string)lead["fields"]["full_name"]);
            Assert.Equal("+919812345678", (string)lead["fields"]["phone_number"]);
            standIns.WaitFor(line => line.StartsWith("Graph API: exchanged youraccesstoken for "));
            Assert.Contains("Lead ID: 1207459915", File.ReadAllText("webhook_log.txt"));

            // Notifications that arrive together all log and answer.
            var together = await Task.WhenAll(Enumerable.Range(0, 30).Select(i => Task.Run(() => PostSigned(Webhook("1207459915")))));
            // Every one of the 30 concurrent posts must answer 200.
            Assert.All(together, r => Assert.Equal(HttpStatusCode.OK, r.StatusCode));
        }

        [Fact]
        public async Task LeadNotificationRefusesUnsignedOrBadWebhooksAndUnknownLeads()
        {
            // A body that is not JSON at all must give 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Post("api/FBWeb/Post", "{not json")).StatusCode);
            // Valid JSON that lacks the object field and any changes must also give 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Api.Post("api/FBWeb/Post", new { entry = new[] { new { id = "5501" } } })).StatusCode);
            // The same webhook sent through Api.Post instead of PostSigned must be refused with
            // 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await Api.Post("api/FBWeb/Post", Webhook("1207459915"))).StatusCode);
            // A correctly signed notification whose lead id differs from the one the success test
            // uses must end in 500.
            Assert.Equal(HttpStatusCode.InternalServerError, (await PostSigned(Webhook("404404"))).StatusCode);
        }

        [Fact]
        public async Task SendMessageReachesTelegram()
        {
            var response = await Api.Post("api/Webhooks/SendMessage?remarks=x");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The predicate compares the whole printed line, so both the chat part and the text
            // "hi" must match exactly.
            standIns.WaitFor(line => line == "Telegram Bot API: sendMessage to chat <CHAT_ID>: hi");
        }
    }
}
