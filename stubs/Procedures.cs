/*
 * Stand-in for the SQL Server databases behind the back end: each database (the connection's
 * Initial Catalog) keeps its tables in memory, seeded from data.json, and has the stored
 * procedures that data.json lists for it, written from what the back end sends and reads. Every
 * row stored is printed as one line: procedure, database, the row with its Id.
 */
using System.Text.Json;

sealed class ProcResult
{
    public Dictionary<string, object?> Outputs { get; } = new(StringComparer.OrdinalIgnoreCase);
    public (string Name, byte Type)[]? Columns { get; init; }
    public List<object?[]> Rows { get; } = new();
    public long? RowCount { get; init; }
}

sealed class Procedures
{
    sealed record Database(HashSet<string> Procedures, Dictionary<string, List<Dictionary<string, object?>>> Tables);

    readonly Dictionary<string, Database> databases = new(StringComparer.OrdinalIgnoreCase);

    public Procedures(JsonElement data)
    {
        foreach (var db in data.EnumerateObject())
        {
            databases[db.Name] = new Database(
                db.Value.GetProperty("procedures").EnumerateArray().Select(p => p.GetString()!).ToHashSet(),
                db.Value.GetProperty("tables").EnumerateObject().ToDictionary(t => t.Name, t => t.Value.EnumerateArray().Select(Row).ToList()));
        }
    }

    static Dictionary<string, object?> Row(JsonElement row) => row.EnumerateObject().ToDictionary(c => c.Name, c => c.Value.ValueKind switch
    {
        JsonValueKind.String => c.Value.GetString(),
        JsonValueKind.Number => c.Value.GetInt64(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => (object?)null,
    });

    // Null when the database has no such procedure.
    public ProcResult? Call(string database, string name, List<RpcParam> parameters)
    {
        if (!databases.TryGetValue(database, out var db) || !db.Procedures.Contains(name)) return null;
        // Every input parameter is kept, whatever its name or type. SQL Server instead rejects a
        // call that names a parameter the procedure does not declare, or that leaves out one
        // without a default.
        var input = parameters.Where(p => !p.Output).ToDictionary(p => p.Name.TrimStart('@'), p => p.Value, StringComparer.OrdinalIgnoreCase);
        lock (db)
        {
            switch (name)
            {
                case "USP_C_Query_Create_Facebook":
                case "USP_C_Query_Create_JD":
                case "USP_C_Query_Create_DemoFacebook":
                    return Insert(database, db, name, "Queries", input);
                case "EmailSchedules_Create":
                {
                    var result = Insert(database, db, name, "EmailSchedules", input);
                    result.Outputs["@IsSuccess"] = true;
                    result.Outputs["@Message"] = "E-mail scheduled.";
                    return result;
                }
                case "GetClientIdFromFormId":
                {
                    // An unknown form leaves @ClientId NULL.
                    var form = Table(db, "FacebookForms").FirstOrDefault(f => f["FormId"]?.ToString() == input["FormId"]?.ToString());
                    var result = new ProcResult();
                    result.Outputs["@ClientId"] = form?["ClientId"];
                    return result;
                }
                case "GetQuotationEmailSettings_ForFrontend":
                {
                    string[] texts = { "DisplayName", "FromEmail", "CCEmail", "EmailSubject", "EmailSignature", "EmailBody" };
                    var result = new ProcResult { Columns = texts.Select(c => (c, (byte)0xE7)).Append(("IsAutoEmail", (byte)0x68)).ToArray() };
                    foreach (var settings in Table(db, "QuotationEmailSettings").Where(s => Convert.ToInt64(s["ClientId"]) == Convert.ToInt64(input["ClientId"])))
                        result.Rows.Add(result.Columns.Select(c => settings.GetValueOrDefault(c.Name)).ToArray());
                    return result;
                }
                default:
                    return null;
            }
        }
    }

    static ProcResult Insert(string database, Database db, string procedure, string table, Dictionary<string, object?> input)
    {
        var rows = Table(db, table);
        var row = new Dictionary<string, object?> { ["Id"] = rows.Count + 1L };
        foreach (var (column, value) in input) row[column] = value;
        rows.Add(row);
        Console.WriteLine($"{procedure} {database} {JsonSerializer.Serialize(row)}");
        var result = new ProcResult { RowCount = 1 };
        result.Outputs["@Id"] = row["Id"];
        return result;
    }

    static List<Dictionary<string, object?>> Table(Database db, string name)
    {
        if (!db.Tables.TryGetValue(name, out var rows)) db.Tables[name] = rows = new();
        return rows;
    }
}
