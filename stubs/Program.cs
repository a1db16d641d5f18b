/*
 * Starts the stand-ins for the servers the back end calls and that cannot be had here:
 *   dotnet stubs/bin/Stubs.dll SQL_PORT HTTP_PORT
 * serves the SQL Server stand-in (TdsServer, Procedures) on 127.0.0.1:SQL_PORT and the Graph API
 * and Telegram Bot API stand-ins (GraphApi, TelegramApi) on http://127.0.0.1:HTTP_PORT/, with
 * the data of data.json beside the program. Each prints one line for what it stores or answers.
 */
using System.Net;
using System.Text.Json;

var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).RootElement;
int sqlPort = int.Parse(args[0]), httpPort = int.Parse(args[1]);

var sql = new TdsServer(new Procedures(data.GetProperty("databases")));
var graph = new GraphApi(data.GetProperty("graph"));
var telegram = new TelegramApi();
var http = new HttpListener();
http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
http.Start();

var tasks = new List<Task> { sql.RunAsync(sqlPort), Task.Run(ServeHttp) };
Console.WriteLine($"Stand-ins listening: SQL Server on 127.0.0.1:{sqlPort}, Graph API and Telegram Bot API on http://127.0.0.1:{httpPort}/");
await Task.WhenAll(tasks);

async Task ServeHttp()
{
    while (true)
    {
        var context = await http.GetContextAsync();
        var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath);
        var (status, body) = path.StartsWith("/bot") ? telegram.Answer(path, context.Request.QueryString) : graph.Answer(path, context.Request.QueryString);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(body));
        context.Response.Close();
    }
}
