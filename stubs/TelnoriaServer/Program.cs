// Stand-in used for local runs and tests: replaces the sign-in service and the launcher backend.
// Usage: dotnet run --project stubs/TelnoriaServer -- [--data path] [--urls http://127.0.0.1:5000]
using TelnoriaServer;

string? dataPath = null, urls = null;
for (var i = 0; i < args.Length; i++)
{
    var (name, value) = args[i].Split('=', 2) is [var n, var v] ? (n, (string?)v) : (args[i], null);
    if (name is not ("--data" or "--urls"))
    {
        Console.Error.WriteLine($"Unknown argument '{args[i]}'. Usage: [--data path] [--urls http://127.0.0.1:5000]");
        return 2;
    }
    value ??= i + 1 < args.Length ? args[++i] : null;
    if (value is null) { Console.Error.WriteLine($"{name} needs a value."); return 2; }
    if (name == "--data") dataPath = value; else urls = value;
}

StandInData data;
try { data = StandInData.Load(dataPath); }
catch (Exception e) { Console.Error.WriteLine($"Cannot load data: {e.Message}"); return 1; }

WebApplication app;
try { app = StandIn.Create(data, urls); }
catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 2; }

await app.StartAsync();
Console.WriteLine($"Stand-in server listening on {string.Join(", ", app.Urls)} (data folder: {data.DataDirectory})");
await app.WaitForShutdownAsync();
return 0;
