/*
 * Reports whether a launcher update exists and starts the updater UI.
 */
namespace vLauncher.Services.Interfaces;

public interface IUpdateService
{
    bool UpdateExists { get; }

    void LaunchUpdaterUI();
}
