/*
 * Options object carrying the base URL of the launcher backend API.
 */
namespace vLauncher.Options;

public class LauncherBackendApiOptions
{
    public string BaseUrl { get; set; }
}
