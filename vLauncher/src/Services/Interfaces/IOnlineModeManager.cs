namespace vLauncher.Services.Interfaces;

public interface IOnlineModeManager
{
    OnlineMode OnlineMode { get; }

    event EventHandler OnOnlineModeChangd;

    void SwitchOnlineMode(OnlineMode onlineMode);
}
