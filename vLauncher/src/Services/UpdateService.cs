/*
 * Forwards the update check and the updater launch to the static Updater.
 */
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

internal class UpdateService : IUpdateService
{
    public bool UpdateExists => Updater.UpdateExists;

    public void LaunchUpdaterUI() => Updater.LaunchUpdaterUI();
}
