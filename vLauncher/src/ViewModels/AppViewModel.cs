/*
 * Per-app view model that copies an AppModel's name, subtitle, image, size, revision and state
 * into bindable properties, and builds the card views and context buttons that the UI shows for
 * that app. The constructor copies the initial values, subscribes to the model's exit, progress,
 * error and state events, builds the first view through OnStateChanged, then creates the commands
 * and background workers. Install, update and delete run the model's long operations on
 * BackgroundWorkers. Their completion handlers and the model's events reset InfoText and
 * InfoTextColor, with event handlers marshalled through the WPF dispatcher. The _isRunning flag
 * and the busy state of three workers gate what the command predicates allow.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using vLauncher.Commands;
using vLauncher.Helpers;
using vLauncher.Models;
using vLauncher.Resources;
using vLauncher.Services.Interfaces;
using vLauncher.Views;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.ViewModels
{
    // for each app there is an apviewmodel
    public class AppViewModel : INotifyPropertyChanged
    {
        #region AppModel

        /// <summary>
        /// The wrapped model; its State, Subtitle, SizeOnDisk and Revision are re-read on every
        /// state change and after each worker finishes, so this class keeps no separate copy of app
        /// status beyond the bindable mirrors.
        /// </summary>
        private AppModel _appModel;

        #endregion

        #region Services

        private IOnlineModeManager _onlineModeManager;
        private IUserProfile _userProfile;
        private ILBApi _lBApi;

        #endregion

        #region Worker

        /// <summary>
        /// Set true just before the model is started and cleared only in OnApplicationExit;
        /// RunApplication uses it to choose between focusing the running instance and starting a
        /// new one.
        /// </summary>
        private bool _isRunning = false;

        /// <summary>
        /// One worker per long model operation, created in the constructor; RunWorkerAsync on a
        /// worker that is still busy throws, so callers check IsBusy or _isBusy first.
        /// </summary>
        private BackgroundWorker _updateWorker;
        private BackgroundWorker _installWorker;
        private BackgroundWorker _deleteWorker;
        private BackgroundWorker _openScreenshotsWorker;

        /// <summary>
        /// Covers install, update and delete but not the screenshot worker, so fetching a cloud
        /// screenshot link never blocks the install, update or delete predicates.
        /// </summary>
        private bool _isBusy => _updateWorker.IsBusy || _installWorker.IsBusy || _deleteWorker.IsBusy;

        #endregion

        #region Commands

        /// <summary>
        /// Assigned once in the constructor through private setters; each assignment raises
        /// PropertyChanged so name-based bindings such as "RunCommand" can resolve them.
        /// </summary>
        private ICommand showPatchNotesCommand;
        private ICommand installCommand;
        private ICommand deleteCommand;
        private ICommand updateCommand;
        private ICommand runCommand;
        private ICommand contextButtonCommand;
        private ICommand openLocalScreenshotFolderCommand;
        private ICommand openCloudScreenshotLinkCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Both are replaced wholesale by the Setup methods rather than mutated, and views bind to
        /// them by property name.
        /// </summary>
        private UserControl cardView;
        private UserControl contextButton;
        private string appName;
        private string infoText;
        private SolidColorBrush infoTextColor;
        private string cardImagePath;
        private float? sizeOnDisk;
        private int? versionNumber;
        private AppState appState;

        #endregion

        #region Events

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every setter below compares with the backing field first, so assigning an equal value
        /// raises no notification.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            PropertyChanged?
                .Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region Accessors

        public ICommand ShowPatchNotesCommand
        {
            get { return showPatchNotesCommand; }
            private set { if (showPatchNotesCommand != value) { showPatchNotesCommand = value; RaisePropertyChanged(nameof(ShowPatchNotesCommand)); } }
        }

        public ICommand InstallCommand
        {
            get { return installCommand; }
            private set { if (installCommand != value) { installCommand = value; RaisePropertyChanged(nameof(InstallCommand)); } }
        }

        public ICommand DeleteCommand
        {
            get { return deleteCommand; }
            private set { if (deleteCommand != value) { deleteCommand = value; RaisePropertyChanged(nameof(DeleteCommand)); } }
        }

        public ICommand UpdateCommand
        {
            get { return updateCommand; }
            private set { if (updateCommand != value) { updateCommand = value; RaisePropertyChanged(nameof(UpdateCommand)); } }
        }

        public ICommand RunCommand
        {
            get { return runCommand; }
            private set { if (runCommand != value) { runCommand = value; RaisePropertyChanged(nameof(RunCommand)); } }
        }

        public ICommand ContextButtonCommand
        {
            get { return contextButtonCommand; }
            private set { if (contextButtonCommand != value) { contextButtonCommand = value; RaisePropertyChanged(nameof(ContextButtonCommand)); } }
        }

        public ICommand OpenLocalScreenshotFolderCommand
        {
            get { return openLocalScreenshotFolderCommand; }
            private set { if (openLocalScreenshotFolderCommand != value) { openLocalScreenshotFolderCommand = value; RaisePropertyChanged(nameof(OpenLocalScreenshotFolderCommand)); } }
        }

        public ICommand OpenCloudScreenshotLinkCommand
        {
            get { return openCloudScreenshotLinkCommand; }
            private set { if (openCloudScreenshotLinkCommand != value) { openCloudScreenshotLinkCommand = value; RaisePropertyChanged(nameof(OpenCloudScreenshotLinkCommand)); } }
        }

        public UserControl CardView
        {
            get { return cardView; }
            set { if (cardView != value) { cardView = value; RaisePropertyChanged(nameof(CardView)); } }
        }

        public UserControl ContextButton
        {
            get { return contextButton; }
            set { if (contextButton != value) { contextButton = value; RaisePropertyChanged(nameof(ContextButton)); } }
        }

        public string AppName
        {
            get { return appName; }
            private set { if (appName != value) { appName = value; RaisePropertyChanged(nameof(AppName)); } }
        }

        public string InfoText
        {
            get { return infoText; }
            private set { if (infoText != value) { infoText = value; RaisePropertyChanged(nameof(InfoText)); } }
        }

        public SolidColorBrush InfoTextColor
        {
            get { return infoTextColor; }
            set { if (infoTextColor != value) { infoTextColor = value; RaisePropertyChanged(nameof(InfoTextColor)); } }
        }

        public string CardImagePath
        {
            // Resolution order: a non-empty stored path wins; otherwise a thumbnail named after
            // FriendlyName in App.ThumbnailScreenshotDirectory is used if the file exists. For
            // FriendlyName "Demo" that is ThumbnailScreenshotDirectory\Demo.jpg. Otherwise the
            // bundled placeholder is used, found relative to the current working directory.
            get
            {
                string thumbnailPath = Path.Combine(App.ThumbnailScreenshotDirectory, this._appModel.FriendlyName + ".jpg");
                if(File.Exists(thumbnailPath) && (string.IsNullOrEmpty(cardImagePath)))
                {
                    return thumbnailPath;
                }
                else if (string.IsNullOrEmpty(cardImagePath))
                {
                    return Path.Combine(Directory.GetCurrentDirectory(), @"Resources\missing_app_image.png");
                }
                else { return cardImagePath; }
            }
            // Notification fires only when the stored path changes, so a thumbnail file appearing
            // later is picked up only when the binding reads the getter again.
            set { if (cardImagePath != value) { cardImagePath = value; RaisePropertyChanged(nameof(CardImagePath)); } }
        }

        public float? SizeOnDisk
        {
            get { return sizeOnDisk; }
            set { if (sizeOnDisk != value) { sizeOnDisk = value; RaisePropertyChanged(nameof(SizeOnDisk)); } }
        }

        public int? VersionNumber
        {
            get { return versionNumber; }
            set { if (versionNumber != value) { versionNumber = value; RaisePropertyChanged(nameof(VersionNumber)); } }
        }

        public AppState AppState
        {
            get { return appState; }
            set { if (appState != value) { appState = value; RaisePropertyChanged(nameof(AppState)); } }
        }

        #endregion

        /// <summary>
        /// The initial OnStateChanged call runs before the commands and workers exist; the Setup
        /// methods it reaches only create views and bindings, so they touch neither.
        /// </summary>
        public AppViewModel(AppModel appModel, IOnlineModeManager onlineModeManager, IUserProfile userProfile, ILBApi lBApi)
        {
            // inject services
            this._userProfile = userProfile;
            this._lBApi = lBApi;

            // subscribe to online mode changed event
            this._onlineModeManager = onlineModeManager;
            // Any online-mode change makes the model re-check for updates, which can in turn raise
            // StateChanged and rebuild the card.
            this._onlineModeManager.OnOnlineModeChanged += OnOnlineStateChanged;

            this._appModel = appModel;


            // subscribe events
            this._appModel.ApplicationExit += OnApplicationExit;
            // Progress, error and exit events may arrive off the UI thread, which is why each of
            // their handlers dispatches its property writes.
            this._appModel.UpdateProgressed += OnUpdateProgress;
            this._appModel.UpdateErrorOccured += OnUpdateErrorOccured;
            this._appModel.StateChanged += OnStateChanged;

            // Initialize view with default values
            this.AppName = this._appModel.FriendlyName;
            this.InfoText = this._appModel.Subtitle;
            this.InfoTextColor = TelnoriaColors.vLightGrey;
            this.CardImagePath = _appModel.PreviewImagePath;
            this.SizeOnDisk = _appModel.SizeOnDisk;
            this.AppState = this._appModel.State;
            this.VersionNumber = this._appModel.Revision;

            // initial state showing default view
            OnStateChanged(this, EventArgs.Empty);

            // Initialize commands
            this.ShowPatchNotesCommand = new Command(ShowPatchNotes, CanShowPatchNotes);
            // The command properties are assigned after the initial view was built, and each
            // assignment raises PropertyChanged.
            this.RunCommand = new Command(RunApplication, CanRunApplication);
            this.UpdateCommand = new Command(UpdateApplication, CanUpdateApplication);
            this.DeleteCommand = new Command(DeleteApplication, CanDeleteApplication);
            this.InstallCommand = new Command(InstallApplication, CanInstallApplication);
            this.OpenLocalScreenshotFolderCommand = new Command(OpenLocalScreenshotFolder, CanOpenLocalScreenshotFolder);
            this.OpenCloudScreenshotLinkCommand = new Command(OpenCloudScreenshotLink, CanOpenCloudScreenshotLink);
            // Built from SwitchContext alone, with no can-execute predicate passed.
            this.ContextButtonCommand = new Command(SwitchContext);


            // Initialize workers
            this._updateWorker = new BackgroundWorker();
            // Each worker's DoWork calls into the model on a pool thread; RunWorkerCompleted
            // handlers reset the info text once the work ends.
            this._updateWorker.DoWork += UpdateWorkerWork;
            this._updateWorker.RunWorkerCompleted += UpdateWorkerCompleted;

            this._deleteWorker = new BackgroundWorker();
            this._deleteWorker.DoWork += DeleteWorkerWork;
            this._deleteWorker.RunWorkerCompleted += DeleteWorkerCompleted;

            this._installWorker = new BackgroundWorker();
            this._installWorker.DoWork += InstallWorkerWork;
            this._installWorker.RunWorkerCompleted += InstallWorkerCompleted;

            this._openScreenshotsWorker = new BackgroundWorker();
            // This worker has no completion handler; it only opens the link.
            this._openScreenshotsWorker.DoWork += OpenCloudScreenshotLinkInBackGround;


        }

        /// <summary>
        /// Same update check as SyncApp, triggered by the online-mode event.
        /// </summary>
        private void OnOnlineStateChanged(object? sender, EventArgs e)
        {
            // refresh the app
            _appModel.CheckForUpdates();
        }

        /// <summary>
        /// Public entry for callers outside this class to request the same update check.
        /// </summary>
        public void SyncApp()
        {
            _appModel.CheckForUpdates();
        }

        private void OpenCloudScreenshotLink()
        {
            // A click while a link is still being fetched is ignored rather than queued.
            if (_openScreenshotsWorker.IsBusy) { return; }
            else { _openScreenshotsWorker.RunWorkerAsync(); }
        }

        private void OpenCloudScreenshotLinkInBackGround(object? sender, DoWorkEventArgs e)
        {
            // Blocking on .Result is done on the worker thread, so the UI stays responsive while
            // the API call runs.
            string screenshotLink = _lBApi.GetScreenshotShareForApplication(_appModel.Id).Result;

            // only web links are opened, and without a command shell
            if (!Uri.TryCreate(screenshotLink, UriKind.Absolute, out Uri? screenshotUri)
                || (screenshotUri.Scheme != Uri.UriSchemeHttp && screenshotUri.Scheme != Uri.UriSchemeHttps)) { return; }

            // start external process
            new Process()
            {
                // With UseShellExecute the operating system opens the URI with its default handler
                // instead of running it as a program.
                StartInfo = new ProcessStartInfo()
                {
                    FileName = screenshotUri.AbsoluteUri,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                }
            }.Start();
        }

        /// <summary>
        /// Both cloud credentials must be non-empty; no network check is made here.
        /// </summary>
        private bool CanOpenCloudScreenshotLink()
        {
            // user must be logged in with username and password
            if (string.IsNullOrEmpty(_userProfile.NextcloudUsername) || string.IsNullOrEmpty(_userProfile.NextcloudPassword)) { return false; }
            else { return true; }
        }

        private void OpenLocalScreenshotFolder()
        {
            // Explorer receives the folder path as its argument; CanOpenLocalScreenshotFolder
            // requires that path to be non-empty.
            Process.Start("explorer.exe", _appModel.LocalScreenshotFolder);
        }

        private bool CanOpenLocalScreenshotFolder()
        {
            // a local screenshot folder must be known
            if (string.IsNullOrEmpty(_appModel.LocalScreenshotFolder)) { return false; }
            else { return true; }
        }

        #region Event handling

        /// <summary>
        /// Re-reads the model's status into the bindable properties, then rebuilds the card on the
        /// UI thread with a synchronous Invoke, so the raising thread waits until the new view
        /// exists. Incomplete reuses the outdated layout; a state not listed, such as a combination
        /// of flags, leaves the current view as it is.
        /// </summary>
        private void OnStateChanged(object? sender, EventArgs e)
        {
            AppState = this._appModel.State;
            SizeOnDisk = _appModel.SizeOnDisk;
            VersionNumber = _appModel.Revision;

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            switch (this.AppState)
            {
                case AppState.NotInstalled:
                    dispatcher.Invoke(() => { SetupNotInstalled(); });
                    break;
                case AppState.Outdated:
                    dispatcher.Invoke(() => { SetupOutDated(); });
                    break;
                case AppState.UptoDate:
                    dispatcher.Invoke(() => { SetupUpToDate(); });
                    break;
                case AppState.Incomplete:
                    dispatcher.Invoke(() => { SetupOutDated(); });
                    break;
            }
        }

        #endregion

        #region Commandextern

        /// <summary>
        /// Only full Online mode qualifies; OnlyAppUpdates does not.
        /// </summary>
        private bool CanShowPatchNotes() { return (_onlineModeManager.OnlineMode == OnlineMode.Online); }

        private void ShowPatchNotes()
        {
        }

        /// <summary>
        /// State is treated as bit flags; the result is true when State shares a bit with UptoDate
        /// or with Outdated.
        /// </summary>
        private bool CanRunApplication()
        {
            return ((_appModel.State & AppState.UptoDate) | (_appModel.State & AppState.Outdated))>0;
        }

        /// <summary>
        /// A second run request while the app is running brings the existing instance forward
        /// instead of starting another.
        /// </summary>
        private void RunApplication()
        {
            if (_isRunning)
            {
                // set focus to app
                this._appModel.PullIntoForeground();
            }
            else
            {
                StartNewApplicationInstance();
            }

        }

        private void StartNewApplicationInstance()
        {
            // The running text and flag are set before Start is called, so they are already in
            // place when the model starts the app.
            this.InfoTextColor = TelnoriaColors.vGreen;
            this.InfoText = "Projekt wird ausgeführt...";
            this._isRunning = true;
            try
            {
                _appModel.Start(_userProfile.NextcloudUsername, _userProfile.NextcloudPassword);
            }
            catch (Exception ex)
            {
                // On a start failure the subtitle and grey colour are restored, then the error
                // message is shown in a modal box.
                this.InfoTextColor = TelnoriaColors.vLightGrey;
                this.InfoText = _appModel.Subtitle;
                var result = ModalBoxDialogs.ShowMessageModalBox(ex.Message, "Fehler beim Projektstart", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
            }
        }

        private void OnApplicationExit(object? sender, EventArgs e)
        {
            // Writes run through the dispatcher so the reset happens on the UI thread whichever
            // thread the model raises ApplicationExit on.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.InfoTextColor = TelnoriaColors.vLightGrey;
                this.InfoText = _appModel.Subtitle;
                this._isRunning = false;
            });
        }

        private bool CanUpdateApplication()
        {
            // can update if not busy, if the app is furthermore a) outdated and b) online mode is set accordingly
            if (((_appModel.State & AppState.Outdated) | (_appModel.State & AppState.Incomplete)) > 0)
            {
                if (_onlineModeManager.OnlineMode == OnlineMode.Online || _onlineModeManager.OnlineMode == OnlineMode.OnlyAppUpdates)
                {
                    return !_isBusy;
                }
            }
            return false;
        }

        private void UpdateApplication()
        {
            // The busy check avoids starting a busy worker; SwitchContext runs even when nothing
            // was started, so the options view is left either way.
            if (!_isBusy) { this._updateWorker.RunWorkerAsync(); }
            SwitchContext();
        }

        #endregion

        #region Workerextern

        // responsible for bg updates
        private void UpdateWorkerWork(object? sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; progress and errors come back through the model's
            // UpdateProgressed and UpdateErrorOccured events.
            this._appModel.Update();
        }

        // bg update finished
        private void UpdateWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the thread that started the worker, normally the UI thread, so the
            // properties are set directly.
            this.InfoText = this._appModel.Subtitle;
            this.InfoTextColor = TelnoriaColors.vLightGrey;
        }
        /// <summary>
        /// progress is a byte count; the unit is chosen by powers of 1024. For example 3000 is
        /// under 1024², so it is divided by 1024 to 2.93 and shown as "3KB". 5242880 is 5 MB, and
        /// 1610612736 becomes "1.5GB". B, KB and MB are rounded to whole numbers; GB keeps up to
        /// two decimals.
        /// </summary>
        private void OnUpdateProgress(object? sender, long progress)
        {
            string value;
            double printval;
            if (progress < Math.Pow(1024, 1))
            {
                printval = progress / Math.Pow(1024, 0);
                value = string.Format("{0:0}B heruntergeladen", printval);
            }
            else if (progress < Math.Pow(1024, 2))
            {
                printval = progress / Math.Pow(1024, 1);
                value = string.Format("{0:0}KB heruntergeladen", printval);
            }
            else if (progress < Math.Pow(1024, 3))
            {
                printval = progress / Math.Pow(1024, 2);
                value = string.Format("{0:0}MB heruntergeladen", printval);
            }
            else
            {
                printval = progress / Math.Pow(1024, 3);
                value = string.Format("{0:0.##}GB heruntergeladen", printval);
            }

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.InfoText = value;
                this.InfoTextColor = TelnoriaColors.vBlue;
            });
        }
        private void OnUpdateErrorOccured(object? sender, Exception exception)
        {
            // The null-conditional skips the dispatch when no Application exists. Because the
            // modal box is shown inside Invoke, the raising thread waits until the user closes it.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                this.InfoText = _appModel.Subtitle;
                this.InfoTextColor = TelnoriaColors.vLightGrey;
                var result = ModalBoxDialogs.ShowMessageModalBox(exception.Message, "Fehler beim Herunterladen", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
            });

        }

        private bool CanDeleteApplication()
        {
            // Any state without the NotInstalled bit can be deleted, provided no install, update
            // or delete worker is running.
            return ((_appModel.State & AppState.NotInstalled) == 0) && !_isBusy;
        }

        private void DeleteApplication()
        {
            // The red deleting text is set before the worker starts and stays until
            // DeleteWorkerCompleted restores the subtitle.
            this.InfoText = "Anwendung wird gelöscht";
            this.InfoTextColor = TelnoriaColors.vRed;
            this._deleteWorker.RunWorkerAsync();
            SwitchContext();
        }

        private void DeleteWorkerWork(object? sender, EventArgs e)
        {
            try
            {
                // Exceptions are caught inside the worker, so DeleteWorkerCompleted still runs and
                // restores the subtitle after the error box closes.
                this._appModel.Delete();
            }
            catch (Exception ex)
            {
                // Invoke returns the dialog's result and blocks the worker thread until the box is
                // dismissed.
                var result = System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return ModalBoxDialogs.ShowMessageModalBox(ex.Message, "Fehler beim Löschen", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
                });
            }
        }

        private void DeleteWorkerCompleted(object? sender, EventArgs e)
        {
            this.InfoText = this._appModel.Subtitle;
            this.InfoTextColor = TelnoriaColors.vLightGrey;
        }

        private bool CanInstallApplication()
        {
            // can install when app is not installed and no worker is busy

            return (this._appModel.State == AppState.NotInstalled) && !_isBusy;
        }

        private void InstallApplication()
        {
            var inputPath = String.Empty;
            // A WinForms folder picker is used. The install goes into a subfolder named after the
            // app: picking D:\Games for FriendlyName "Demo" gives D:\Games\Demo.
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    inputPath = Path.Combine(fbd.SelectedPath, _appModel.FriendlyName);

                }
            }

            // A cancelled dialog or a blank selection leaves the path empty, and the method
            // returns before starting the worker or switching the view.
            if (inputPath == String.Empty) return;
            _installWorker.RunWorkerAsync(inputPath);
            SwitchContext();
        }
        private void InstallWorkerWork(object? sender, DoWorkEventArgs e)
        {
            // InstallApplication always passes the path; this guard fails the worker if it is
            // started without one.
            if (e.Argument is null) { throw new ArgumentNullException(nameof(e.Argument)); }
            string installationPath = e.Argument as string;
            // The second argument is true in Online and OnlyAppUpdates modes, the same modes that
            // allow updates.
            this._appModel.Install(installationPath, _onlineModeManager.OnlineMode == OnlineMode.Online || _onlineModeManager.OnlineMode == OnlineMode.OnlyAppUpdates);
        }
        private void InstallWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            this.InfoText = this._appModel.Subtitle;
            this.InfoTextColor = TelnoriaColors.vLightGrey;
        }

        #endregion

        #region Viewcontrolextern

        /// <summary>
        /// Toggles between the main card and an options view. If the card is not an AppCardView,
        /// the card for the current state is rebuilt, and the Outdated|NotInstalled combination is
        /// left unchanged. Otherwise the button type decides. Tracing a not-installed app: the card
        /// carries a CloudContextButton, so a click opens the download options with a
        /// CloseContextButton. The next click finds no AppCardView and returns to
        /// SetupNotInstalled.
        /// </summary>
        private void SwitchContext()
        {
            // switch between default options and install/download view

            if (!(CardView is AppCardView))
            {
                switch (AppState)
                {
                    case AppState.Outdated | AppState.NotInstalled:
                        break;
                    case AppState.NotInstalled:
                        SetupNotInstalled();
                        break;
                    case AppState.Outdated:
                        SetupOutDated();
                        break;
                    case AppState.UptoDate:
                        SetupUpToDate();
                        break;
                    case AppState.Incomplete:
                        SetupOutDated();
                        break;
                }
            }
            else if (ContextButton is DefaultContextButton)
            {
                SetupDefaultOptions();
            }
            else if (ContextButton is CloudContextButton)
            {
                SetupDownloadOptions();
            }

        }

        private void SetupNotInstalled()
        {
            // Not-installed cards get a CloudContextButton, which SwitchContext maps to the
            // download options view.
            SetupAppCardView();
            ContextButton = new CloudContextButton(this);
            ContextButton.SetBinding(CloudContextButton.CommandProperty, "ContextButtonCommand");
        }

        private void SetupOutDated()
        {
            // DefaultContextButton, which SwitchContext maps to the default options, is built with
            // true here and with false in SetupUpToDate.
            ContextButton = new DefaultContextButton(this, true);
            ContextButton.SetBinding(DefaultContextButton.CommandProperty, "ContextButtonCommand");
            SetupAppCardView();
        }

        private void SetupUpToDate()
        {
            // Same layout as SetupOutDated apart from the false flag passed to the button.
            ContextButton = new DefaultContextButton(this, false);
            ContextButton.SetBinding(DefaultContextButton.CommandProperty, "ContextButtonCommand");
            SetupAppCardView();
        }

        private void SetupAppCardView()
        {
            // Bindings on the outgoing view are cleared before it is replaced, so it stops
            // tracking this view model's properties.
            if (CardView != null) { BindingOperations.ClearAllBindings(CardView); }
            CardView = new AppCardView(this);
            // Clicking the card runs RunCommand, which starts the app or focuses it if it is
            // already running.
            CardView.SetBinding(AppCardView.AppViewClickedCommandProperty, "RunCommand");
            CardView.SetBinding(AppCardView.ContextButtonProperty, "ContextButton");
        }

        private void SetupDownloadOptions()
        {
            if (CardView != null) { BindingOperations.ClearAllBindings(CardView); }
            // The download view binds its download action to InstallCommand, which is allowed only
            // in the exact NotInstalled state with no busy worker.
            CardView = new AppDownloadOptionsView(this);
            CardView.SetBinding(AppDownloadOptionsView.DownloadCommandProperty, "InstallCommand");
            CardView.SetBinding(AppDownloadOptionsView.ContextButtonProperty, "ContextButton");
            // A CloseContextButton makes the next SwitchContext call leave this view, because
            // CardView is then not an AppCardView.
            ContextButton = new CloseContextButton(this);
            ContextButton.SetBinding(CloseContextButton.CommandProperty, "ContextButtonCommand");

        }

        private void SetupDefaultOptions()
        {
            if (CardView != null) { BindingOperations.ClearAllBindings(CardView); }
            // Binds the state, size, revision, delete, patch-notes and both screenshot commands by
            // property name, so later changes to those properties update this view.
            CardView = new AppDefaultOptionsView(this);
            CardView.SetBinding(AppDefaultOptionsView.AppStateProperty, "AppState");
            CardView.SetBinding(AppDefaultOptionsView.SizeOnDiskProperty, "SizeOnDisk");
            CardView.SetBinding(AppDefaultOptionsView.RevisionNumberProperty, "VersionNumber");
            CardView.SetBinding(AppDefaultOptionsView.DeleteCommandProperty, "DeleteCommand");
            CardView.SetBinding(AppDefaultOptionsView.ShowPatchNotesCommandProperty, "ShowPatchNotesCommand");
            CardView.SetBinding(AppDefaultOptionsView.ContextButtonProperty, "ContextButton");
            CardView.SetBinding(AppDefaultOptionsView.LocalScreenshotCommandProperty, "OpenLocalScreenshotFolderCommand");
            CardView.SetBinding(AppDefaultOptionsView.CloudScreenshotCommandProperty, "OpenCloudScreenshotLinkCommand");
            // As in the download view, the close button returns to the main card on the next
            // SwitchContext call.
            ContextButton = new CloseContextButton(this);
            ContextButton.SetBinding(CloseContextButton.CommandProperty, "ContextButtonCommand");
        }


        #endregion
    }
}
