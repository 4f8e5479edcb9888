/*
 * Represents one installable application and manages its lifecycle: installing or updating it from
 * an SVN checkout, deleting it, reporting its state and size, and launching its executable. The
 * path is stored per application id in the path repository, and every install, update and delete
 * ends by recomputing the state through CheckForUpdates, which raises StateChanged only when the
 * state actually changes. Start launches the executable and raises ApplicationExit when the
 * process ends. PullIntoForeground then searches in the background for a child process of the
 * launched executable and brings its window to the front.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using vLauncher.Extensions;
using vLauncher.Helpers;
using vLauncher.Services.Interfaces;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.Models;

public class AppModel
{
    private readonly IAppPathRepository _appPathRepository;
    private readonly AppInfo _appInfo;
    private readonly SvnInfo _svnInfo;
    private readonly ILauncherSvnClient _svnClient;
    /// <summary>
    /// Supports cancellation so the window search can be stopped once the launched process exits.
    /// </summary>
    private readonly BackgroundWorker _pullIntoForegroundWorker;
    /// <summary>
    /// Holds the running process; it is set back to null by the Exited handler.
    /// </summary>
    private Process? _applicationProcess;

    public float? SizeOnDisk { get; private set; }
    public AppState State { get; private set; }

    public string Id => _appInfo.Id;
    public string FriendlyName => _appInfo.FriendlyName;
    public string PreviewImagePath => _appInfo.PreviewImagePath;
    public string LocalPath => _appPathRepository.GetAppPath(_appInfo.Id);
    public string Subtitle => _appInfo.Subtitle;
    /// <summary>
    /// Prefers a folder named after FriendlyName under the shared screenshot directory, then a
    /// Screenshots folder inside the install path, and returns an empty string if neither exists.
    /// </summary>
    public string LocalScreenshotFolder
    {
        get
        {
            if (Directory.Exists(Path.Combine(App.MainScreenshotDirectory, FriendlyName)))
            {
                return Path.Combine(App.MainScreenshotDirectory, FriendlyName);
            }
            if (Directory.Exists(Path.Combine(LocalPath, "Screenshots")))
            {
                return Path.Combine(LocalPath, "Screenshots");
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Recomputed on every read, and may query the remote repository. It gives the repository
    /// revision when Outdated, the local revision when UptoDate, and 0 otherwise.
    /// </summary>
    public int Revision => GetRevision();
    public event UpdateProgressEventhandler? UpdateProgressed;
    public event UpdateErrorEventhandler? UpdateErrorOccured;
    public event EventHandler? ApplicationExit;
    public event EventHandler? StateChanged;
    public delegate void UpdateProgressEventhandler(object sender, long progress);
    public delegate void UpdateErrorEventhandler(object sender, Exception exception);


    public AppModel(AppInfo appInfo, SvnInfo svnInfo, ILauncherSvnClient svnClient, IAppPathRepository appPathRepository)
    {
        _appPathRepository = appPathRepository;
        _appInfo = appInfo;
        _svnInfo = svnInfo;
        _svnClient = svnClient;
        _pullIntoForegroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
        _pullIntoForegroundWorker.DoWork += PullIntoForegroundWork;
        // Sets State and SizeOnDisk before callers use the model; no StateChanged handler can be
        // attached yet.
        UpdateState();
    }

    private void Update(string path)
    {
        try
        {
            _svnClient.Checkout(path, _svnInfo, args =>
            {
                UpdateProgressed?.Invoke(this, args.Progress);
            });
        }
        catch (Exception exception)
        {
            UpdateErrorOccured?.Invoke(this, exception);
            Serilog.Log.Error(exception, $"Error on Update:{exception.Message}");
        }
        finally
        {
            // Runs even after a failed checkout, so the path is recorded and the state is re-read
            // from disk either way.
            _appPathRepository.SetAppPath(_appInfo.Id, path);
            UpdateState();
        }
    }

    public void Install(string path, bool online = true)
    {
        // A leftover folder that is not a working copy is wiped and recreated so the checkout
        // starts from an empty directory.
        if (Directory.Exists(path) && !_svnClient.IsWorkingCopy(path) && State == AppState.NotInstalled)
        {
            new DirectoryInfo(path) { Attributes = FileAttributes.Normal }.ForceDelete();
            Directory.CreateDirectory(path);
        }

        if (online)
        {
            Update(path);
            return;
        }

        // Offline install only registers an existing folder; its state then comes from the SVN
        // status of that folder.
        _appPathRepository.SetAppPath(_appInfo.Id, path);
        UpdateState();
    }

    public void Update()
    {
        Update(LocalPath);
    }

    public void Delete()
    {
        // An empty path means the application is not installed, so there is nothing to delete.
        if (string.IsNullOrEmpty(LocalPath))
        {
            return;
        }

        new DirectoryInfo(LocalPath).ForceDelete();
        _appPathRepository.RemoveAppPath(_appInfo.Id);
        UpdateState();
    }

    public string GetPatchNotes()
    {
        if (string.IsNullOrEmpty(LocalPath))
        {
            return string.Empty;
        }

        return _svnClient.GetLastLog(LocalPath, _svnInfo);
    }

    private int GetRevision()
    {
        if (State == AppState.Outdated)
        {
            return _svnClient.GetRepoRevisionNumber(_svnInfo.RepositoryPath);
        }

        if (State == AppState.UptoDate)
        {
            return _svnClient.GetLocalRevisionNumber(LocalPath);
        }

        return 0;
    }

    private void UpdateState()
    {
        CheckForUpdates();
    }

    public void CheckForUpdates()
    {
        var state = string.IsNullOrEmpty(LocalPath) || !Directory.Exists(LocalPath) 
            ? AppState.NotInstalled 
            : _svnClient.Status(LocalPath, _svnInfo);

        // An unchanged state returns early, so SizeOnDisk is not recomputed and no event fires.
        if (state == State)
        {
            return;
        }

        if (state is AppState.Outdated or AppState.UptoDate)
        {
            // Converts bytes to GiB, e.g. 2147483648 bytes / 1024^3 = 2.0.
            SizeOnDisk = (float)(new DirectoryInfo(LocalPath).DirSize() / Math.Pow(1024, 3));
        }
        else
        {
            SizeOnDisk = null;
        }


        State = state;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Start(string uploadUsername, string uploadPassword)
    {
        // Locked applications are not started, but ApplicationExit is still raised so listeners
        // treat the launch as finished.
        if (_appInfo.Locked)
        {
            ModalBoxDialogs.ShowMessageModalBox("Die Anwendung kann nicht gestartet werden, da sie nicht freigegeben ist.", "Info", ModalBoxButtons.Yes, ModalBoxType.Info);
            ApplicationExit?.Invoke(this, EventArgs.Empty);
            return;
        }


        try
        {
            var directory = new DirectoryInfo(LocalPath);
            // Uses the first .exe in the top level of the install folder.
            var exeFile = directory.EnumerateFiles("*.exe").FirstOrDefault();

            _applicationProcess = new Process();
            _applicationProcess.StartInfo.FileName = exeFile!.FullName;
            _applicationProcess.StartInfo.Arguments = _appInfo.GetExecutionArgs();
            _applicationProcess.StartInfo.Arguments += $" UploadPassword=\"{AppModel2.EscapeArgument(uploadPassword)}\"";
            _applicationProcess.StartInfo.Arguments += $" UploadUsername=\"{AppModel2.EscapeArgument(uploadUsername)}\"";
            _applicationProcess.EnableRaisingEvents = true;
            // Raised on a thread other than the caller's. It releases the process, stops any
            // pending window search and forwards the exit.
            _applicationProcess.Exited += (sender, args) =>
            {
                (sender as Process)?.Dispose();
                _applicationProcess = null;
                CancelPullIntoForeGround();
                ApplicationExit?.Invoke(this, args);
            };
            _applicationProcess.Start();
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, $"Error on ApplicationStart: {e.Message}");
            ApplicationExit?.Invoke(this, EventArgs.Empty);
            throw;
        }
    }

    public void PullIntoForeground()
    {
        // Calls made while a search is already running are ignored.
        if (!_pullIntoForegroundWorker.IsBusy)
        {
            _pullIntoForegroundWorker.RunWorkerAsync();
        }
    }

    private void PullIntoForegroundWork(object? sender, DoWorkEventArgs e)
    {
        if (_applicationProcess == null)
        {
            return;
        }

        // Only a process with this name whose parent is the started executable qualifies; if
        // several match, the last one wins.
        var procs = Process.GetProcessesByName("Project-Win64-Shipping");
        Process? shippingProc = null;
        foreach (var process in procs)
        {
            try
            {
                if (process.Parent()?.Id == _applicationProcess.Id)
                {
                    shippingProc = process;
                }
            }
            catch (Exception)
            {
                // Processes that have exited or cannot be inspected are skipped.
                continue;
            }
        }

        if (shippingProc == null)
        {
            return;
        }

        // Polls up to 20 times at 500 ms, about 10 seconds, for the child's main window before
        // giving up, and stops early once the search is cancelled.
        for (var i = 0; i < 20 && !_pullIntoForegroundWorker.CancellationPending; i++)
        {
            if (shippingProc.MainWindowHandle != IntPtr.Zero)
            {
                Interops.SetForegroundWindow(shippingProc.MainWindowHandle);
                break;
            }

            // Blocking is acceptable here because this runs on the worker's background thread.
            Task.Delay(500).GetAwaiter().GetResult();
        }
    }

    private void CancelPullIntoForeGround()
    {
        // CancelAsync only sets CancellationPending, which the polling loop checks before each
        // attempt.
        if (_pullIntoForegroundWorker.IsBusy)
        {
            _pullIntoForegroundWorker.CancelAsync();
        }
    }
}
