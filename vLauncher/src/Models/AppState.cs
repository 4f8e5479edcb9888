namespace vLauncher.Models
{
    /// <summary>
    /// Flags, so callers can test several states at once; the order also ranks them, so every
    /// state above NotInstalled has files on disk.
    /// </summary>
    [Flags]
    public enum AppState
    {
        None = 0,
        New = 1,
        NotInstalled = 2,
        Outdated = 4,
        UptoDate = 8,
        Incomplete = 16,
        Faulty = 32,
    }
}
