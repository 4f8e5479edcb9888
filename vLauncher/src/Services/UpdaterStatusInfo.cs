namespace vLauncher.Services;

/// <summary>
/// Exit codes of "updater.exe /justcheck": 0 when it found an update.
/// </summary>
internal enum UpdaterStatusInfo
{
    None = 0,
    NoUpdatesFound,
}
