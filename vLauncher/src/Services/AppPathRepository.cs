/*
 * Maps application ids to install folders in memory. The map is loaded once from the JSON file in
 * the constructor and the whole file is rewritten after every change.
 */
using System.IO;
using System.Text.Json;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// Install folder of each application, kept in apppaths.json in the app data folder.
/// </summary>
internal class AppPathRepository : IAppPathRepository
{
    private readonly string filePath = Path.Combine(App.AppDataPath, "apppaths.json");
    private readonly Dictionary<string, string> appPaths;

    public AppPathRepository()
    {
        // A missing file, or one whose JSON is the literal null, starts an empty map. Malformed
        // JSON throws from the constructor.
        appPaths = File.Exists(filePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? new()
            : new();
    }

    /// <summary>
    /// An unknown id gives an empty string, not null.
    /// </summary>
    public string GetAppPath(string appId) => appPaths.GetValueOrDefault(appId, string.Empty);

    public void SetAppPath(string appId, string path)
    {
        appPaths[appId] = path;
        Save();
    }

    public void RemoveAppPath(string appId)
    {
        appPaths.Remove(appId);
        Save();
    }

    private void Save() => File.WriteAllText(filePath, JsonSerializer.Serialize(appPaths));
}
