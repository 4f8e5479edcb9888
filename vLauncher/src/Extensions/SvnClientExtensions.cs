using SharpSvn;
using vLauncher.Services.Interfaces;

namespace vLauncher.Extensions;

public static class SvnClientExtensions
{
    /// <summary>
    /// Hands the launcher's proxy to Subversion's "servers" options; without UseProxy the client
    /// keeps its own configuration.
    /// </summary>
    public static void HandleProxySettings(this SvnClient client, ISettings settings)
    {
        if (!settings.UseProxy)
            return;

        client.Configuration.SetOption("servers", "global", "http-proxy-host", settings.ProxyUrl ?? string.Empty);
        client.Configuration.SetOption("servers", "global", "http-proxy-port", settings.ProxyPort ?? string.Empty);
        client.Configuration.SetOption("servers", "global", "http-proxy-username", settings.ProxyUsername ?? string.Empty);
        client.Configuration.SetOption("servers", "global", "http-proxy-password", settings.ProxyPassword ?? string.Empty);
    }
}
