using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using vLauncher.Extensions;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// Settings kept in settings.json under the app data folder and loaded when an instance is built.
/// </summary>
internal class Settings : ISettings
{
    /// <summary>
    /// Deserializing builds another Settings, whose constructor would read the file again; this
    /// flag stops that recursion.
    /// </summary>
    private static bool initStarted;
    private const string fileName = "settings.json";

    public Settings()
    {
        var path = Path.Combine(App.AppDataPath, fileName);
        if (File.Exists(path) && !initStarted)
        {
            initStarted = true;
            Settings settings = LoadFromFile(path);
            settings.CopyProperties(this);
            initStarted = false;
        }
    }

    private static Settings LoadFromFile(string path)
    {
        return JsonSerializer.Deserialize<Settings>(File.ReadAllText(path));
    }


    public void SaveToFile()
    {
        var path = Path.Combine(App.AppDataPath, fileName);

        string settingsJson = JsonSerializer.Serialize(this);
        File.WriteAllText(path, settingsJson);
    }


    #region Settings

    public string? ProxyUrl { get; set; }
    public string? ProxyPort { get; set; }
    public string? ProxyUsername { get; set; }
    public string? ProxyPassword { get; set; }

    private bool useProxy;
    
    /// <summary>
    /// Setting this swaps the process-wide default proxy for HttpClient.
    /// </summary>
    public bool UseProxy
    {
        get => useProxy;
        set
        {
            // Turning the proxy off again does nothing; turning it on always applies the current
            // fields, so corrected fields take effect while the flag is already on.
            if (!value && !useProxy) return;

            useProxy = value;

            if (useProxy)
            {
                try
                {
                    // Uses the proxy fields as they are when this runs, so they are declared, saved
                    // and loaded before this flag; a missing or non-numeric port throws and leaves
                    // the old proxy in place.
                    HttpClient.DefaultProxy = new WebProxy(ProxyUrl!, int.Parse(ProxyPort!))
                    {
                        Credentials = new NetworkCredential(ProxyUsername!, ProxyPassword!)
                    };
                    
                }
                catch
                {
                }
            }
            else
            {
                // A WebProxy with no address, so requests go direct.
                HttpClient.DefaultProxy = new WebProxy();
            }
        }
    }
    #endregion
}
