/*
 * Runs updater.exe from the current working directory with /justcheck and casts its exit code to
 * UpdaterStatusInfo, caching the status in a static field. A missing executable counts as
 * NoUpdatesFound. LaunchUpdaterUI starts the same executable without arguments and does not wait
 * for it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace vLauncher.Services;

[Obsolete]
internal class Updater
{
    private static readonly string updaterExe =
        Path.Combine(Directory.GetCurrentDirectory(), "updater.exe");

    private static UpdaterStatusInfo updateExistsInfo;

    public static bool UpdateExists
    {
        get
        {
            // None also means "not yet checked", so a None status from the updater triggers a new
            // check on every read.
            if (updateExistsInfo == UpdaterStatusInfo.None) updateExistsInfo = CheckForUpdate();

            // Only a None status reports true; any other status reports false.
            if (updateExistsInfo == UpdaterStatusInfo.None) return true;

            return false;
        }
    }

    private static UpdaterStatusInfo CheckForUpdate()
    {
        if (!File.Exists(updaterExe)) return UpdaterStatusInfo.NoUpdatesFound;
        using var p = new Process
        {
            StartInfo =
            {
                Arguments = "/justcheck",
                FileName = updaterExe
            }
        };

        p.Start();

        // Blocks the caller until the updater exits.
        p.WaitForExit();
        return (UpdaterStatusInfo)p.ExitCode;
    }

    public static void LaunchUpdaterUI()
    {
        if (!File.Exists(updaterExe)) return;
        using var p = new Process
        {
            StartInfo =
            {
                FileName = updaterExe
            }
        };

        p.Start();
    }
}
