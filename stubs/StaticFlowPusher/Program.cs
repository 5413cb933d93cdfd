// StaticFlowPusher: a plain stand-in for an SDN controller's static flow pusher REST API, the
// host that Controller -> Push flows (FlowPusher in src/JsonFlowObject.cs) talks to. It is not a
// controller: it commands no switch. It keeps the entries it is sent, by name, and prints one
// line for each clear and each entry kept, so that a user sees what the program pushed.
// Start: dotnet run --project stubs/StaticFlowPusher --urls http://127.0.0.1:8080
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
// Only the lines below are wanted on the console, not a log line for every request.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var entries = new Dictionary<string, JsonElement>();

// Drops every entry held.
app.MapGet("/wm/staticflowpusher/clear/all/json", () =>
{
    int dropped;
    lock (entries)
    {
        dropped = entries.Count;
        entries.Clear();
    }
    Console.WriteLine($"clear: {dropped} entries dropped");
    return Results.Json(new { status = "Deleted all flows." });
});

// Keeps one entry under its name; a second entry of the same name replaces the first.
app.MapPost("/wm/staticflowpusher/json", (JsonElement entry) =>
{
    string? Field(string name) =>
        entry.ValueKind == JsonValueKind.Object && entry.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    string? switchID = Field("switch");
    string? name = Field("name");
    if (string.IsNullOrEmpty(switchID) || string.IsNullOrEmpty(name))
    {
        return Results.Json(new { status = "Entry not pushed: switch and name are required." }, statusCode: StatusCodes.Status400BadRequest);
    }

    lock (entries)
    {
        entries[name] = entry.Clone();
    }
    string addresses = Field("arp_tpa") is string arpTpa
        ? "arp_tpa=" + arpTpa
        : "ipv4_src=" + Field("ipv4_src") + " ipv4_dst=" + Field("ipv4_dst");
    Console.WriteLine($"entry: switch={switchID} name={name} in_port={Field("in_port")} actions={Field("actions")} {addresses}");
    return Results.Json(new { status = "Entry pushed" });
});

app.Run();
