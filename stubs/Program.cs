/*
 * Starts the stand-ins for the servers the back end calls and that cannot be had here:
 *   dotnet stubs/bin/Stubs.dll SQL_PORT
 * serves the SQL Server stand-in (TdsServer, Procedures) on 127.0.0.1:SQL_PORT, with the data of
 * data.json beside the program. Each stand-in prints one line for what it stores or answers.
 */
using System.Text.Json;

var data = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).RootElement;
var sqlPort = int.Parse(args[0]);

var sql = new TdsServer(new Procedures(data.GetProperty("databases")));
var tasks = new List<Task> { sql.RunAsync(sqlPort) };
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{sqlPort}");
await Task.WhenAny(tasks);
await Task.WhenAll(tasks);
