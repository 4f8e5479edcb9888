/*
 * Wraps SharpSvn operations used to install and inspect application folders that are Subversion
 * working copies. Each method that reaches SharpSvn creates its own SvnClient and applies the
 * proxy settings from ISettings; the operations that take an SvnInfo also force its user name and
 * password. Checkout fetches the HEAD revision with progress reporting and cancellation. Status
 * combines local directory checks, the working copy status, the repository revision and the
 * current online mode into an AppState.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using SharpSvn;
using SharpSvn.Security;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using vLauncher.Extensions;
using vLauncher.Models;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

public class LauncherSvnClient : ILauncherSvnClient
{
    private readonly ISettings _settings;
    private readonly IOnlineModeManager _onlineModeManager;

    public LauncherSvnClient(ISettings proxySettings, IOnlineModeManager onlineModeManager)
    {
        _settings = proxySettings;
        _onlineModeManager = onlineModeManager;
    }

    public void Checkout(string path, SvnInfo svnInfo, Action<SvnProgressEventArgs>? onProgressAction = null, CancellationToken cancelationToken = new())
    {
        using SvnClient client = new();
        client.HandleProxySettings(_settings);

        // The Exit handler sets this flag and the Cancel handler polls it, so closing the
        // application aborts a running checkout.
        bool applicationShutDown = false;

        // The Exit event is subscribed on the UI thread because Checkout is called from background
        // threads; the handler is removed again when the checkout ends.
        ExitEventHandler onExit = (object sender, ExitEventArgs args) =>
        {
            applicationShutDown = true;
        };
        Application.Current.Dispatcher.Invoke(() => Application.Current.Exit += onExit);

        client.Authentication.ForceCredentials(svnInfo.SvnUserName, svnInfo.SvnPassword);

        // Setting Cancel to true makes SharpSvn stop the operation with SVN_ERR_CANCELLED, which
        // the catch below turns into a silent return.
        client.Cancel += (object sender, SvnCancelEventArgs args) =>
        {
            args.Cancel = applicationShutDown || cancelationToken.IsCancellationRequested;
        };

        client.Progress += (object sender, SvnProgressEventArgs e) =>
        {
            onProgressAction?.Invoke(e);
        };

        // Define the repository URI and destination path
        var repositoryUri = new SvnUriTarget(svnInfo.RepositoryPath);
        var checkoutArgs = new SvnCheckOutArgs
        {
            Revision = SvnRevision.Head
        };

        try
        {
            // Attempt to perform the checkout operation
            client.CheckOut(repositoryUri, path, checkoutArgs);
        }
        catch(SvnException ex)
        {
            // A locked or cleanup-required working copy gets one CleanUp and one retried checkout.
            // If either of these fails, the exception is logged and rethrown.
            if(ex.SvnErrorCode == SvnErrorCode.SVN_ERR_WC_CLEANUP_REQUIRED ||
                ex.SvnErrorCode == SvnErrorCode.SVN_ERR_WC_LOCKED)
            {
                Serilog.Log.Information(ex, "Error on checkout attempt: " + ex.Message);

                // If an error occurs, perform a cleanup operation on the destination directory
                // This is necessary if the checkout operation was interrupted or not completed

                try
                {
                    client.CleanUp(path);

                    // After the cleanup, try the checkout operation again
                    client.CheckOut(repositoryUri, path, checkoutArgs);
                }
                catch(SvnException cleanupEx)
                {
                    // Handle or log exceptions that occur during the cleanup or checkout operation
                    Serilog.Log.Error(cleanupEx, "Error on subsequent cleanup/checkout attempt: " + cleanupEx.Message);

                    throw;
                }
            }
            else if(ex.SvnErrorCode == SvnErrorCode.SVN_ERR_CANCELLED)
            {
                // process got canceled.
                return;
            }
            else
            {
                Serilog.Log.Error(ex, $"Error on Checkout: {ex.Message} | {ex.SvnErrorCode}");

                // Handle or log other types of SVN exceptions that are not related to the cleanup scenario
                throw;
            }
        }
        finally
        {
            // The null-conditional skips unsubscribing when Application.Current is already null.
            // Removing the handler keeps the Exit event from holding this closure after the call
            // returns.
            Application.Current?.Dispatcher.Invoke(() => Application.Current.Exit -= onExit);
        }
    }

    public string GetLastLog(string path, SvnInfo svnInfo)
    {
        using SvnClient client = new();
        client.HandleProxySettings(_settings);
        client.Authentication.ForceCredentials(svnInfo.SvnUserName, svnInfo.SvnPassword);

        try
        {
            client.GetLog(path, out var log);

            // This returns the message of the first entry GetLog yields for the path. An empty log
            // makes this index throw, and that exception is logged and rethrown like any other.
            return log[0].LogMessage;
        }
        catch(Exception ex)
        {
            Serilog.Log.Error(ex, "Error while trying to get last log.");
            throw;
        }
    }

    public int GetLocalRevisionNumber(string path)
    {
        // A missing directory counts as revision 0, so any positive repository revision compares
        // as newer.
        if(!Directory.Exists(path))
        {
            return 0;
        }

        using SvnClient svnClient = new();
        svnClient.HandleProxySettings(_settings);
        var target = new SvnPathTarget(path);

        svnClient.GetInfo(target, out var info);
        // Convert.ToInt32 throws OverflowException if the revision exceeds the int range. No
        // credentials are forced here or in GetRepoRevisionNumber.
        return Convert.ToInt32(info.Revision);
    }

    public int GetRepoRevisionNumber(string repo)
    {
        using SvnClient svnClient = new();
        svnClient.HandleProxySettings(_settings);
        var target = new SvnUriTarget(repo);

        svnClient.GetInfo(target, out var info);
        return Convert.ToInt32(info.Revision);
    }

    public AppState Status(string path, SvnInfo svnInfo)
    {
        // An empty path gives None and a missing directory gives NotInstalled, both before any SVN
        // call is made.
        if(string.IsNullOrEmpty(path))
        {
            return AppState.None;
        }

        // Directory does not exist locally
        DirectoryInfo localAppDir = new(path);

        if(!localAppDir.Exists)
        {
            return AppState.NotInstalled;
        }

        using SvnClient svnClient = new();
        svnClient.HandleProxySettings(_settings);
        svnClient.Authentication.ForceCredentials(svnInfo.SvnUserName, svnInfo.SvnPassword);

        Collection<SvnStatusEventArgs>? states = new();

        try
        {
            svnClient.GetStatus(path, out states);
        }
        catch(SvnException ex)
        {
            // A folder that is not a working copy is reported as NotInstalled. Other SvnException
            // codes are swallowed and evaluation continues below.
            if(ex.SvnErrorCode == SvnErrorCode.SVN_ERR_WC_NOT_WORKING_COPY)
            {
                return AppState.NotInstalled;
            }
        }

        FileInfo? appExecutable = localAppDir.EnumerateFiles("*.exe").FirstOrDefault();

        // Only the first status entry and the first *.exe in the top-level folder are considered.
        // No entry and no executable together mean NotInstalled, and an Incomplete node means
        // Incomplete.
        var status = states.Count > 0 ? states[0].LocalNodeStatus : SvnStatus.None;

        if(status == SvnStatus.None && appExecutable is null)
        {
            return AppState.NotInstalled;
        }
        else if(status == SvnStatus.Incomplete)
        {
            return AppState.Incomplete;
        }

        SvnInfoEventArgs? repoInfo;
        // If the repository cannot be reached, the installation is reported as UptoDate, so an
        // existing copy is not flagged.
        try
        {
            Uri repositoryUri = new(svnInfo.RepositoryPath);
            svnClient.GetInfo(repositoryUri, out repoInfo);
        }
        catch(SvnRepositoryIOException)
        {
            return AppState.UptoDate;
        }

        // Outside Offline mode the repository and installed revisions are compared. For example,
        // repository 120 against installed 118 with an executable present gives Outdated, and
        // equal revisions with an executable give UptoDate. A missing executable falls through to
        // Faulty, while Offline mode always gives UptoDate.
        if(_onlineModeManager.OnlineMode != OnlineMode.Offline)
        {
            var svnTarget = SvnTarget.FromString(path);
            svnClient.GetInfo(svnTarget, out var installedInfo);
            bool executableExists = appExecutable is not null && appExecutable.Exists;
            if(repoInfo.Revision > installedInfo.Revision &&
               executableExists)
            {
                return AppState.Outdated;
            }
            else if(executableExists)
            {
                return AppState.UptoDate;
            }
        }
        else
        {
            return AppState.UptoDate;
        }

        return AppState.Faulty;
    }

    public bool IsWorkingCopy(string path)
    {
        try
        {
            using SvnClient svnClient = new();
            svnClient.HandleProxySettings(_settings);
            var target = new SvnPathTarget(path);

            // Any exception from creating the client or reading the info returns false, not just a
            // not-a-working-copy error.
            svnClient.GetInfo(target, out var info);
            return true;
        }
        catch(Exception)
        {
            return false;
        }
    }
}
