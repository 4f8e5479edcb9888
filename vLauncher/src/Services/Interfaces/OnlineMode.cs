namespace vLauncher.Services.Interfaces;

/// <summary>
/// Ordered from least to most: Offline starts only installed applications, OnlyAppUpdates also
/// updates them, Online also talks to the backend.
/// </summary>
public enum OnlineMode
{
    Offline,
    OnlyAppUpdates,
    Online,
}
