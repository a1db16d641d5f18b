/*
 * Stand-in for the Facebook Graph API: one app (id and secret), its access tokens, each valid or
 * expired, and its leads, read from data.json's "graph". It answers the three calls the lead
 * webhook makes: debug_token, oauth/access_token (fb_exchange_token) and a lead by its id.
 */
using System.Collections.Specialized;
using System.Text.Json;

sealed class GraphApi
{
    readonly string appId, appSecret;
    readonly Dictionary<string, bool> tokens;   // token -> valid
    readonly Dictionary<string, JsonElement> leads;

    public GraphApi(JsonElement data)
    {
        appId = data.GetProperty("app").GetProperty("id").GetString()!;
        appSecret = data.GetProperty("app").GetProperty("secret").GetString()!;
        tokens = data.GetProperty("tokens").EnumerateArray().ToDictionary(t => t.GetProperty("token").GetString()!, t => t.GetProperty("valid").GetBoolean());
        leads = data.GetProperty("leads").EnumerateArray().ToDictionary(l => l.GetProperty("id").GetString()!);
    }

    // The path starts with the API version, e.g. /v17.0/debug_token.
    public (int Status, object Body) Answer(string path, NameValueCollection query)
    {
        var segments = path.Trim('/').Split('/');
        lock (tokens)
        {
            // A path without the version segment lands in the default case and is refused, while
            // the Graph API serves unversioned calls on the app's default version.
            switch (string.Join('/', segments.Skip(1)))
            {
                case "debug_token":
                {
                    if (query["access_token"] != appId + "|" + appSecret) return Error("debug_token: invalid app access token", 190);
                    bool valid = tokens.GetValueOrDefault(query["input_token"] ?? "");
                    Console.WriteLine($"Graph API: debug_token {query["input_token"]}: is_valid {valid}");
                    return (200, new { data = new { app_id = appId, is_valid = valid } });
                }
                case "oauth/access_token":
                {
                    var old = query["fb_exchange_token"] ?? "";
                    // Any known token can be exchanged here, even one marked expired, whereas the
                    // Graph API refuses to exchange an expired token.
                    if (query["grant_type"] != "fb_exchange_token" || query["client_id"] != appId || query["client_secret"] != appSecret || !tokens.ContainsKey(old))
                        return Error("oauth/access_token: app or token not known", 190);
                    var token = $"stand-in-token-{tokens.Count + 1}";
                    tokens[token] = true;
                    Console.WriteLine($"Graph API: exchanged {old} for {token}");
                    return (200, new { access_token = token, token_type = "bearer", expires_in = 5184000 });
                }
                default:
                {
                    if (!tokens.GetValueOrDefault(query["access_token"] ?? "")) return Error("invalid or expired access token", 190);
                    if (segments.Length != 2 || !leads.TryGetValue(segments[1], out var lead)) return Error($"object {path} does not exist", 100);
                    Console.WriteLine($"Graph API: lead {segments[1]} answered");
                    return (200, lead);
                }
            }
        }
    }

    static (int, object) Error(string message, int code)
    {
        Console.WriteLine($"Graph API: refused: {message}");
        return (400, new { error = new { message, type = "OAuthException", code } });
    }
}
