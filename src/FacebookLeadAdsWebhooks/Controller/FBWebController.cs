/*
 * Handles Facebook Lead Ads webhook traffic through a Web API controller. A GET answers the
 * subscription handshake by echoing hub.challenge when the mode and verify token match. A POST
 * reads and parses the notification, takes its first leadgen_id and checks the X-Hub-Signature-256
 * HMAC. It then confirms the access token through RefreshAccessTokenIfNeeded, which calls
 * IsAccessTokenValid first, fetches the lead from the Graph API and returns its id, creation time
 * and the first value of each form field. The static HttpClient and the lock-guarded log file are
 * shared by every request.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting.Contexts;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Threading;
using FacebookLeadAdsWebhooks.Controllers;
namespace FacebookLeadAdsWebhooks.Controller
{
    /// <summary>
    /// Web API creates a new controller per request, so only the static members below carry state
    /// between requests.
    /// </summary>
    public class FBWebController : ApiController
    {
        // Initialize a static, reusable HttpClient
        private static readonly ExceptionLogger objectt = new ExceptionLogger();

        /// <summary>
        /// Shared by all Graph API calls; its default headers are never changed here, so concurrent
        /// requests can reuse it.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        private const string VERIFY_TOKEN = "123456"; // Custom value you create and match in Facebook App config

        /// <summary>
        /// A relative path, so it resolves against the process's current directory.
        /// </summary>
        private const string LogFile = "webhook_log.txt";
        /// <summary>
        /// A count of one makes LogAsync a mutual-exclusion lock across all controller instances,
        /// so concurrent requests never interleave entries or collide opening the file.
        /// </summary>
        private static readonly SemaphoreSlim LogFileLock = new SemaphoreSlim(1, 1);

        // The Graph API's base URL (https://graph.facebook.com), from Web.config.
        private static readonly string GraphApiUrl = ConfigurationManager.AppSettings["GraphApiUrl"];

        // Verification endpoint (GET)
        [HttpGet]
        public HttpResponseMessage Get()
        {
            objectt.LogWrite("fbweb");
            // ToDictionary throws on a repeated query key, so each hub.* parameter is expected
            // once.
            var queryParams = Request.GetQueryNameValuePairs()
                                     .ToDictionary(kv => kv.Key, kv => kv.Value);

            // An absent parameter becomes null, which fails the equality checks below and leads to
            // 403.
            string mode = queryParams.ContainsKey("hub.mode") ? queryParams["hub.mode"] : null;
            string token = queryParams.ContainsKey("hub.verify_token") ? queryParams["hub.verify_token"] : null;
            string challenge = queryParams.ContainsKey("hub.challenge") ? queryParams["hub.challenge"] : null;

            // Both mode and token must match exactly. For example, hub.mode=subscribe with the
            // matching token and hub.challenge=42 returns 200 with body 42.
            if (mode == "subscribe" && token == VERIFY_TOKEN)
            {
                // The challenge goes back unchanged as plain text; a missing challenge yields an
                // empty 200 body.
                var response = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(challenge ?? string.Empty, Encoding.UTF8, "text/plain")
                };
                objectt.LogWrite("fbweb end-" + (challenge ?? string.Empty));
                return response;
            }

            return new HttpResponseMessage(HttpStatusCode.Forbidden);
        }

        // Notification endpoint (POST)
        [HttpPost]
        public async Task<IHttpActionResult> Post()
        {
            // Stays empty if reading fails, so later log lines never format a null body.
            string rawPostData = string.Empty;
            objectt.LogWrite("fbweb");
            try
            {
                rawPostData = await Request.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                await LogAsync($"Error reading request body: {ex.Message}");
                return BadRequest("Unable to read request body.");
            }

            await LogAsync($"Raw webhook: {rawPostData}");

            JObject webhook;
            try
            {
                // JObject.Parse needs an object at the root. An array or scalar root throws a
                // JsonException and gets 400.
                webhook = JObject.Parse(rawPostData);
            }
            catch (JsonException jsonEx)
            {
                await LogAsync($"JSON parse error: {jsonEx.Message}\nRaw: {rawPostData}");
                return BadRequest("Invalid JSON");
            }

            // Defensive extraction
            string leadgenId = null;
            try
            {
                // Only the first change of the first entry is read, so other leads batched in the
                // same notification are not looked up. The null-conditional chain gives null for a
                // missing level, but a level of the wrong JSON type can still throw, hence the
                // catch.
                leadgenId = webhook["entry"]?.First?["changes"]?.First?["value"]?["leadgen_id"]?.ToString();
            }
            catch (Exception ex)
            {
                await LogAsync($"Error extracting leadgen_id: {ex.Message}");
            }

            if (string.IsNullOrWhiteSpace(leadgenId))
            {
                await LogAsync($"Missing leadgen_id. Webhook: {rawPostData}");
                return BadRequest("Missing leadgen_id in webhook payload.");
            }

            string appId = "yourappid";
            string appSecret = "yourappsecret";
            string accessToken = "youraccesstoken";

            // Facebook signs each notification: X-Hub-Signature-256 is "sha256=" and the HMAC-SHA256 of the body, keyed with the app secret
            string signature = Request.Headers.TryGetValues("X-Hub-Signature-256", out var signatures) ? signatures.FirstOrDefault() : null;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret)))
            {
                // The HMAC is keyed with the app secret's UTF-8 bytes and hex-encoded in lowercase
                // without dashes. For example, hash bytes 0xAB 0x01 become "AB-01", then
                // "sha256=ab01".
                string expected = "sha256=" + BitConverter.ToString(hmac.ComputeHash(await Request.Content.ReadAsByteArrayAsync())).Replace("-", "").ToLowerInvariant();
                // An absent header leaves signature null, which never equals expected, so unsigned
                // requests get 403.
                if (signature != expected)
                {
                    return StatusCode(HttpStatusCode.Forbidden);
                }
            }

            // Check/fetch access token (use stored if valid, else refresh)
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                await LogAsync("No access token configured.");
                return InternalServerError(new Exception("No access token"));
            }
            // Token refresh logic
            try
            {
                // Returns the same token when debug_token reports it valid, an exchanged
                // long-lived token otherwise, or null on any failure.
                accessToken = await RefreshAccessTokenIfNeeded(accessToken, appId, appSecret);
                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    await LogAsync("Failed to refresh access token.");
                    return InternalServerError(new Exception("Failed to refresh access token."));
                }
            }
            catch (Exception ex)
            {
                await LogAsync($"Refresh token flow error: {ex.Message}");
                return InternalServerError(ex);
            }

            // The lead id and token are URL-escaped so characters such as & or / cannot alter the
            // path or query.
            string graphUrl = $"{GraphApiUrl}/v17.0/{Uri.EscapeDataString(leadgenId)}?access_token={Uri.EscapeDataString(accessToken)}";

            string responseBody;
            try
            {
                var response = await client.GetAsync(graphUrl);
                // A non-2xx Graph response throws HttpRequestException here and is reported as
                // 500.
                response.EnsureSuccessStatusCode();
                responseBody = await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException httpEx)
            {
                await LogAsync($"Graph API request error: {httpEx.Message}\nLead: {leadgenId}");
                return InternalServerError(httpEx);
            }

            JObject graphData;
            try
            {
                graphData = JObject.Parse(responseBody);
            }
            catch (JsonException jsonEx)
            {
                await LogAsync($"Graph JSON parse error: {jsonEx.Message}\nResponse: {responseBody}");
                return InternalServerError(jsonEx);
            }

            var finalData = new Dictionary<string, object>();
            // The id lookup ignores case; the lead counts as found only when id is present.
            if (graphData.GetValue("id", StringComparison.OrdinalIgnoreCase) is JToken leadIdToken)
            {
                finalData["lead_id"] = leadIdToken.ToString();
                // An absent created_time is reported as "N/A" rather than left out.
                finalData["created_time"] = graphData["created_time"]?.ToString() ?? "N/A";

                var fields = new Dictionary<string, string>();
                if (graphData["field_data"] is JArray fieldDataArr)
                {
                    // Children<JObject> skips any array element that is not an object.
                    foreach (var field in fieldDataArr.Children<JObject>())
                    {
                        var name = field["name"]?.ToString();
                        var values = field["values"] as JArray;
                        // Fields with a blank name or no values are dropped, and only the first
                        // value is kept. If a name repeats, the last one seen wins.
                        if (!string.IsNullOrWhiteSpace(name) && values != null && values.Any())
                        {
                            fields[name] = values.First.ToString();
                        }
                    }
                }
                finalData["fields"] = fields;

                // Log lead details
                var logBuilder = new StringBuilder();
                logBuilder.AppendLine($"Lead ID: {finalData["lead_id"]}");
                logBuilder.AppendLine($"Created Time: {finalData["created_time"]}");
                logBuilder.AppendLine("Form Fields:");
                foreach (var kvp in fields)
                {
                    logBuilder.AppendLine($"{kvp.Key}: {kvp.Value}");
                }
                await LogAsync(logBuilder.ToString());
            }
            else
            {
                await LogAsync($"Graph API did not return id. Response: {responseBody}");
                // The request still returns 200, with this error text in place of lead data.
                finalData["error"] = "No leads found or error in fetching data.";
            }

            return Ok(finalData);
        }

        // Check if an access token is still valid (Facebook debug endpoint)
        private async Task<bool> IsAccessTokenValid(string accessToken, string appId, string appSecret)
        {
            // debug_token is authenticated with an app access token built as appId|appSecret. The
            // two parts are escaped separately and the pipe between them is left as is.
            string url = $"{GraphApiUrl}/v17.0/debug_token?input_token={Uri.EscapeDataString(accessToken)}&access_token={Uri.EscapeDataString(appId)}|{Uri.EscapeDataString(appSecret)}";

            string responseBody;
            try
            {
                var response = await client.GetAsync(url);
                // The status code is not checked here; any body without data.is_valid counts as
                // invalid below.
                responseBody = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                await LogAsync($"IsAccessTokenValid error: {ex.Message}");
                return false;
            }

            try
            {
                var json = JObject.Parse(responseBody);
                // Only a literal true counts. A missing value gives null, which is not equal to
                // true.
                bool isValid = json["data"]?["is_valid"]?.ToObject<bool>() == true;
                return isValid;
            }
            catch (JsonException)
            {
                await LogAsync($"IsAccessTokenValid parse error. Response: {responseBody}");
                return false;
            }
        }

        // Request new/refreshed access token if needed (using long-lived token workflow)
        private async Task<string> RefreshAccessTokenIfNeeded(string accessToken, string appId, string appSecret)
        {
            // First check if token is still valid
            if (await IsAccessTokenValid(accessToken, appId, appSecret))
            {
                return accessToken;
            }

            // If not, request new long-lived token
            string url = $"{GraphApiUrl}/v23.0/oauth/access_token?grant_type=fb_exchange_token&client_id={Uri.EscapeDataString(appId)}&client_secret={Uri.EscapeDataString(appSecret)}&fb_exchange_token={Uri.EscapeDataString(accessToken)}";

            string responseBody;
            try
            {
                var resp = await client.GetAsync(url);
                responseBody = await resp.Content.ReadAsStringAsync();
                // A non-success status is logged with its body and reported as null, which Post
                // turns into a 500.
                if (!resp.IsSuccessStatusCode)
                {
                    await LogAsync($"Refresh token request failed: {resp.StatusCode}\nResponse: {responseBody}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                await LogAsync($"RefreshAccessToken error: {ex.Message}");
                return null;
            }

            try
            {
                var json = JObject.Parse(responseBody);
                // A success body without access_token yields null, which Post treats as a failed
                // refresh.
                string newToken = json["access_token"]?.ToString();
                return newToken;
            }
            catch (JsonException)
            {
                await LogAsync($"RefreshAccessToken parse error. Response: {responseBody}");
                return null;
            }
        }

        // Asynchronous file logger
        private async Task LogAsync(string message)
        {
            // Waiting before the try means Release runs only after the semaphore was actually
            // acquired.
            await LogFileLock.WaitAsync();
            try
            {
                // AppendText creates the file if it is missing. Disposing the writer flushes and
                // closes it before the lock is released.
                using (StreamWriter log = File.AppendText(LogFile))
                {
                    // Each entry starts with a local-time stamp line, followed by the message on
                    // the next line.
                    await log.WriteLineAsync($"------ {DateTime.Now:yyyy-MM-dd HH:mm:ss} ------");
                    await log.WriteLineAsync(message);
                }
            }
            finally
            {
                LogFileLock.Release();
            }
        }
    }

    /// <summary>
    /// Groups the same three values that RefreshAccessTokenIfNeeded takes as separate parameters.
    /// </summary>
    public class TokenRefreshRequest
    {
        public string AccessToken { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }
    }
}
