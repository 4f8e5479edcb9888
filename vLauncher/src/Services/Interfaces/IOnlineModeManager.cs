/*
 * The current online mode, with an event raised when it is switched.
 */
namespace vLauncher.Services.Interfaces;

public interface IOnlineModeManager
{
    OnlineMode OnlineMode { get; }

    event EventHandler OnOnlineModeChanged;

    void SwitchOnlineMode(OnlineMode onlineMode);
}
