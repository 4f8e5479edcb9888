/*
 * Subversion work on an application folder: cancellable checkout with progress, last log, local
 * and repository revision numbers, and status as AppState.
 */
using SharpSvn;
using vLauncher.Models;

namespace vLauncher.Services.Interfaces;

public interface ILauncherSvnClient
{
    void Checkout(string path, SvnInfo svnInfo, Action<SvnProgressEventArgs>? onProgressAction = null, CancellationToken cancelationToken = new());

    string GetLastLog(string path, SvnInfo svnInfo);

    int GetLocalRevisionNumber(string path);

    int GetRepoRevisionNumber(string repo);

    AppState Status(string path, SvnInfo svnInfo);

    bool IsWorkingCopy(string path);
}
