/*
 * Proxy settings, all nullable except the on/off switch, persisted by SaveToFile.
 */
namespace vLauncher.Services.Interfaces;

public interface ISettings
{
    bool UseProxy { get; set; }
    string? ProxyUrl { get; set; }
    string? ProxyPort { get; set; }
    string? ProxyUsername { get; set; }
    string? ProxyPassword { get; set; }

    void SaveToFile();
}
