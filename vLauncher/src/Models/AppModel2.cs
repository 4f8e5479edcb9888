/*
 * Wraps one stored application record as a launcher entry that can be installed, updated, deleted
 * and started from an SVN working copy. The constructor resolves SVN credentials and the
 * repository URL from the first group of the user that contains the application, then computes the
 * initial state. Install, Update and Delete change the install path, persist the record through
 * the unit of work and then call CheckForUpdates. CheckForUpdates is the only place that sets
 * State and SizeOnDisk and raises StateChanged. Start launches the first executable in the install
 * folder, and PullIntoForeground then brings the window of a matching child process to the front
 * on a background worker.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using vLauncher.Models.Database;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.Extensions;
using SharpSvn;
using vLauncher.Services;
using System.ComponentModel;
using vLauncher.Helpers;
using vLauncher.Views.ModalBoxes;
using vCloudPublics.DTOs;
using CSharpFunctionalExtensions;

namespace vLauncher.Models
{
    /// <summary>
    /// Holds the credentials and full repository URL passed to every SVN client call for one
    /// application.
    /// </summary>
    public class SvnInfo
    {
        public string SvnUserName { get; set; }
        public string SvnPassword { get; set; }
        public string RepositoryPath { get; set; }
    }

    public class AppModel2
    {
        private readonly TelnoriaApplication _telnoriaApplication;
        private readonly ILauncherSvnClient _svnClient;
        private readonly IUnitOfWork _unitOfWork;
        private readonly SvnInfo _svnInfo;
        /// <summary>
        /// Runs PullIntoForegroundWork off the calling thread; supports cancellation so the window
        /// search can end when the launched process exits.
        /// </summary>
        private readonly BackgroundWorker _pullIntoForegroundWorker;

        /// <summary>
        /// Set by Start and cleared by the Exited handler; PullIntoForegroundWork does nothing
        /// while it is null.
        /// </summary>
        private Process _applicationProcess;

        public float? SizeOnDisk { get; private set; }
        public AppState State { get; private set; }
        public string Id => _telnoriaApplication.Id;

        public string FriendlyName => _telnoriaApplication.FriendlyName;

        public string PreviewImageId => _telnoriaApplication.PreviewImageId;

        public string PreviewImagePath
        {
            get
            {
                // Looks for a thumbnail named after the friendly name, e.g. "Foo.jpg" in the
                // thumbnail directory; otherwise it falls back to a bundled placeholder under the
                // current working directory.
                string image = Path.Combine(App.ThumbnailScreenshotDirectory, _telnoriaApplication.FriendlyName + ".jpg");

                if (File.Exists(image))
                    return image;

                return Path.Combine(Directory.GetCurrentDirectory(), "Resources", "missing_app_image.png");
            }
        }

        public string LocalPath => _telnoriaApplication.InstallPath;

        public string Subtitle => _telnoriaApplication.Subtitle;

        public string LocalScreenshotFolder
        {
            // Prefers a folder named after the application in the main screenshot directory, then
            // a "Screenshots" folder inside the install path, and returns an empty string when
            // neither exists.
            get
            {
                var path = Path.Combine(App.MainScreenshotDirectory, FriendlyName);
                if (Directory.Exists(path))
                    return path;

                if (string.IsNullOrEmpty(LocalPath))
                    return string.Empty;

                path = Path.Combine(LocalPath, "Screenshots");
                if (Directory.Exists(path))
                    return path;

                return string.Empty;
            }
        }

        /// <summary>
        /// Calls into the SVN client on every read, so reading it repeatedly can be expensive.
        /// </summary>
        public int Revision => GetRevision();

        public event UpdateErrorEventhandler UpdateErrorOccured;

        public event EventHandler ApplicationExit;

        public delegate void UpdateErrorEventhandler(object sender, Exception exception);

        public delegate void UpdateProgressEventhandler(object sender, long progress);

        public event UpdateProgressEventhandler UpdateProgressed;

        public event EventHandler StateChanged;

        public AppModel2(TelnoriaApplication telnoriaApplication,
            UserProfile userProfile,
            ILauncherSvnClient svnClient,
            IUnitOfWork unitOfWork)
        {
            _telnoriaApplication = telnoriaApplication;
            _svnClient = svnClient;
            _unitOfWork = unitOfWork;

            // Takes the first group of the profile that lists this application; when no group
            // matches, the credentials become empty strings and RepositoryPath is just RepoName,
            // because concatenating null with a string yields the string.
            var group = userProfile.Groups.Where(group => group.Applications.Contains(telnoriaApplication)).FirstOrDefault();
            _svnInfo = new SvnInfo
            {
                SvnPassword = group?.SvnPassword ?? "",
                SvnUserName = group?.SvnUsername ?? "",
                RepositoryPath = group?.SvnServerUri + telnoriaApplication.RepoName
            };

            _pullIntoForegroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            _pullIntoForegroundWorker.DoWork += PullIntoForegroundWork;

            // Computes the initial State and SizeOnDisk from the install path before any caller
            // subscribes to StateChanged.
            UpdateState();
        }


        public void Update()
        {
            Update(LocalPath);
        }

        private void Update(string path)
        {
            try
            {
                // Checks out or refreshes the working copy at the path, forwarding each progress
                // report through UpdateProgressed.
                _svnClient.Checkout(path, _svnInfo, (args) => UpdateProgressed?.Invoke(this, args.Progress));
            }
            catch (Exception ex)
            {
                UpdateErrorOccured?.Invoke(this, ex);
            }
            finally
            {
                // Runs even when the checkout failed, so the path is recorded, saved and the state
                // recomputed either way.
                _telnoriaApplication.InstallPath = path;
                _unitOfWork.ApplicationManager.Update(_telnoriaApplication);
                _unitOfWork.SaveChanges();
                UpdateState();
            }
        }

        public void Install(string path, bool online = true)
        {
            // Clears a leftover folder that is not an SVN working copy before checkout, but only
            // while the application counts as not installed.
            if (Directory.Exists(path) && !_svnClient.IsWorkingCopy(path) && State == AppState.NotInstalled)
            {
                var dirInfo = new DirectoryInfo(path)
                {
                    Attributes = FileAttributes.Normal
                };
                dirInfo.ForceDelete();
                Directory.CreateDirectory(path);
            }

            if (online)
            {
                Update(path);
            }
            else
            {
                // Offline install only records the path without any SVN access; the state is then
                // derived from whatever is already in that folder.
                _telnoriaApplication.InstallPath = path;
                _unitOfWork.ApplicationManager.Update(_telnoriaApplication);
                _unitOfWork.SaveChanges();
                UpdateState();
            }
        }

        public void Delete()
        {
            // Nothing to remove when no install path is recorded.
            if (string.IsNullOrEmpty(LocalPath))
                return;

            var directoryInfo = new DirectoryInfo(LocalPath);
            directoryInfo.ForceDelete();

            // Clearing the path makes CheckForUpdates report NotInstalled.
            _telnoriaApplication.InstallPath = null;
            _unitOfWork.ApplicationManager.Update(_telnoriaApplication);
            _unitOfWork.SaveChanges();

            UpdateState();
        }

        public string GetPatchNotes()
        {
            if (string.IsNullOrEmpty(LocalPath))
                return string.Empty;

            return _svnClient.GetLastLog(LocalPath, _svnInfo);
        }

        private int GetRevision()
        {
            // Outdated reports the remote repository revision, UptoDate the revision of the local
            // working copy, and every other state reports 0.
            switch (State)
            {
                case AppState.Outdated:
                    return _svnClient.GetRepoRevisionNumber(_svnInfo.RepositoryPath);
                case AppState.UptoDate:
                    return _svnClient.GetLocalRevisionNumber(LocalPath);
                default:
                    return 0;
            }
        }


        private void UpdateState()
        {
            CheckForUpdates();
        }

        /// <summary>
        /// Check if local repository has changes by comparing it to the repository
        /// </summary>
        public void CheckForUpdates()
        {
            AppState state;
            if (string.IsNullOrEmpty(LocalPath) || !Directory.Exists(LocalPath))
            {
                state = AppState.NotInstalled;
            }
            else
            {
                // A missing or empty path short-circuits to NotInstalled, so the SVN client is
                // only asked about folders that exist.
                state = _svnClient.Status(LocalPath, _svnInfo);
            }

            // Returns early when nothing changed, so StateChanged fires only on real transitions
            // and SizeOnDisk is not recomputed.
            if (state == State)
                return;

            // Immediatly update the size on disk; an application that is not installed has none.
            if (state > AppState.NotInstalled)
                SizeOnDisk = (float)(new DirectoryInfo(LocalPath).DirSize() / Math.Pow(1024, 3));
            else
                SizeOnDisk = null;

            State = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the application
        /// </summary>
        /// <exception cref="Exception">Rethrows all Exceptions thrown by a <see cref="Process"/></exception>
        public void Start(string uploadUsername, string uploadPassword)
        {
            // A locked application shows an info dialog and raises ApplicationExit so listeners
            // treat the launch as ended.
            if (_telnoriaApplication.Locked)
            {
                ModalBoxDialogs.ShowMessageModalBox("Die Anwendung kann nicht gestartet werden, da sie nicht freigegeben ist.", "Info", ModalBoxButtons.Yes, ModalBoxType.Info);
                ApplicationExit?.Invoke(this, EventArgs.Empty);
                return;
            }

            try
            {
                var dirInfo = new DirectoryInfo(LocalPath);
                // Takes the first executable in the top level of the install folder; if there is
                // none, the next line throws and the catch below handles it.
                var execFile = dirInfo.EnumerateFiles("*.exe").FirstOrDefault();

                _applicationProcess = new Process();
                _applicationProcess.StartInfo.FileName = execFile.FullName;
                // Appends upload credentials after the application's own arguments, each quoted
                // and escaped by EscapeArgument.
                _applicationProcess.StartInfo.Arguments = $"{_telnoriaApplication.GetExecutionArgs()} UploadPassword=\"{EscapeArgument(uploadPassword)}\" UploadUsername=\"{EscapeArgument(uploadUsername)}\"";
                _applicationProcess.EnableRaisingEvents = true;
                // When the process exits, it is disposed, the reference is cleared and any pending
                // foreground search is cancelled before listeners are told.
                _applicationProcess.Exited += (sender, args) =>
                {
                    (sender as Process)?.Dispose();
                    _applicationProcess = null;
                    CancelPullIntoForeGround();
                    ApplicationExit?.Invoke(this, args);
                };
                _applicationProcess.Start();
            }
            catch (Exception)
            {
                // Listeners get ApplicationExit for any failed launch before the exception is
                // rethrown to the caller.
                ApplicationExit?.Invoke(this, EventArgs.Empty);
                throw;
            }
        }

        /// <summary>
        /// Escapes a value for use inside double quotes on a Windows command line: backslashes are
        /// counted and only doubled where they precede a quote or the end of the value. Null or
        /// empty input is returned unchanged.
        /// </summary>
        internal static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var builder = new StringBuilder();
            int backslashes = 0;
            foreach (var character in value)
            {
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Before a quote, each pending backslash is doubled and one more escapes the
                // quote, e.g. a\"b becomes a\\\"b; backslashes before other characters are kept as
                // they are.
                if (character == '"')
                    builder.Append('\\', backslashes * 2 + 1);
                else
                    builder.Append('\\', backslashes);

                backslashes = 0;
                builder.Append(character);
            }

            // Trailing backslashes are doubled so they do not escape the closing quote, e.g.
            // C:\dir\ becomes C:\dir\\.
            builder.Append('\\', backslashes * 2);
            return builder.ToString();
        }

        public void PullIntoForeground()
        {
            // Calls made while a search is already running are ignored.
            if (!_pullIntoForegroundWorker.IsBusy)
                _pullIntoForegroundWorker.RunWorkerAsync();
        }

        private void PullIntoForegroundWork(object sender, DoWorkEventArgs e)
        {
            if (_applicationProcess == null)
                return;
            
            // Looks for processes with this fixed name whose parent is the launched process; if
            // several match, the last one enumerated wins.
            var processes = Process.GetProcessesByName("Project-Win64-Shipping");
            Process foundProcess = null;
            foreach (var process in processes)
            {
                try
                {
                    if (process.Parent()?.Id == _applicationProcess.Id)
                        foundProcess = process;
                }
                catch
                {
                    // A candidate whose parent cannot be read is skipped.
                    continue;
                }
            }

            if (foundProcess == null)
                return;

            // Waits up to about 10 seconds (20 × 500 ms) for the child to create a main window,
            // and stops early once the search is cancelled.
            for (int i = 0; i < 20 && !_pullIntoForegroundWorker.CancellationPending; i++)
            {
                if (foundProcess.MainWindowHandle != IntPtr.Zero)
                {
                    // Stops waiting as soon as the child has a main window and has been brought to
                    // the front.
                    Helpers.Interops.SetForegroundWindow(foundProcess.MainWindowHandle);
                    break;
                }
                    
                Task.Delay(500).GetAwaiter().GetResult();
            }
        }

        private void CancelPullIntoForeGround()
        {
            // Cancellation is cooperative: the wait loop sees it at its next check, within one 500
            // ms delay.
            if (_pullIntoForegroundWorker.IsBusy)
                _pullIntoForegroundWorker.CancelAsync();
        }
    }
}
