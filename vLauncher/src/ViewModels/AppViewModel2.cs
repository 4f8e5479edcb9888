/*
 * Drives one application card in the launcher: it mirrors an AppModel2's name, subtitle, image,
 * size, revision and state into observable properties and turns user commands into model calls for
 * run, install, update and delete. The model's events (state change, update progress, update
 * error, exit) and the online-mode event flow back in, refreshing the text, colour and views. Four
 * private flags combine into IsBusy, which the install, update and delete command guards check.
 * The card face and an options panel are built in code and swapped through CardView and
 * ContextButton, with SwitchContext flipping between them.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CSharpFunctionalExtensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using vLauncher.Helpers;
using vLauncher.Models;
using vLauncher.Models.Database;
using vLauncher.Resources;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.Views;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.ViewModels
{
    public partial class AppViewModel2 : ObservableObject
    {
        /// <summary>
        /// Source of every displayed value; the constructor subscribes to its events, so this view
        /// model lives as long as the model holds those handlers.
        /// </summary>
        private readonly AppModel2 _appModel;
        private readonly IOnlineModeManager _onlineModeManager;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// The active user is read once in the constructor, so later logins or credential changes
        /// are not seen by the command guards or by Start.
        /// </summary>
        private readonly UserProfile _userProfile;
        private readonly ILauncherBackendApi _launcherBackendApi;
        private readonly ICloudResourceManager _cloudResourceManager;

        [ObservableProperty]
        private UserControl cardView;

        [ObservableProperty]
        private UserControl contextButton;

        [ObservableProperty]
        private string appName;

        [ObservableProperty]
        private string infoText;

        [ObservableProperty]
        private SolidColorBrush infoTextColor;

        [ObservableProperty]
        private string cardImagePath;

        [ObservableProperty]
        private float? sizeOnDisk;

        [ObservableProperty]
        private int? versionNumber;

        [ObservableProperty]
        private AppState appState;

        /// <summary>
        /// These flags make up IsBusy. Install, update and delete set and clear them around their
        /// work, and isRunning is cleared only by the model's ApplicationExit event.
        /// </summary>
        private bool isInstalling = false;
        private bool isDeleting = false;
        private bool isUpdating = false;
        private bool isRunning = false;

        public bool IsBusy { get => isInstalling || isDeleting || isUpdating || isRunning; }

        public AppViewModel2(AppModel2 appModel, IUnitOfWork unitOfWork, ILauncherBackendApi launcherBackendApi, IOnlineModeManager onlineModeManager, ICloudResourceManager cloudResourceManager)
        {
            _onlineModeManager = onlineModeManager;
            _unitOfWork = unitOfWork;
            // Must run before anything reads _userProfile.
            _userProfile = _unitOfWork.UserProfileManager.GetActiveUser();
            _launcherBackendApi = launcherBackendApi;
            _cloudResourceManager = cloudResourceManager;

            _appModel = appModel;
            // Handlers are attached before the first OnStateChanged call below, so any state
            // change from here on reaches the card.
            _appModel.ApplicationExit += OnApplicationExit;
            _appModel.UpdateProgressed += OnUpdateProgress;
            _appModel.UpdateErrorOccured += OnUpdateErrorOccured;
            _appModel.StateChanged += OnStateChanged;
            _onlineModeManager.OnOnlineModeChanged += OnOnlineStateChanged;

            AppName = _appModel.FriendlyName;
            InfoText = _appModel.Subtitle;
            InfoTextColor = TelnoriaColors.vLightGrey;
            CardImagePath = _appModel.PreviewImagePath;
            SizeOnDisk = _appModel.SizeOnDisk;
            AppState = _appModel.State;
            VersionNumber = _appModel.Revision;

            // Builds the initial card and context button for the current state. It goes through
            // Application.Current's dispatcher, so construction needs a running WPF application.
            OnStateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Callers run this after construction to swap in the cloud preview image. The path
        /// replaces CardImagePath only when it is non-empty and names an existing file; otherwise
        /// the model's PreviewImagePath stays.
        /// </summary>
        public async Task InitAsync()
        {
            var path = await _cloudResourceManager.GetImagePathAsync(_appModel.PreviewImageId);

            if(!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                CardImagePath = path;
            }
        }

        private void OnOnlineStateChanged(object sender, EventArgs e)
        {
            // Runs on whichever thread raised the online-mode event; the card then follows through
            // the model's StateChanged event.
            _appModel.CheckForUpdates();
        }

        /// <summary>
        /// Checks the application for updates off the UI thread; the card follows the model's
        /// StateChanged event.
        /// </summary>
        public Task SyncApp() => Task.Run(_appModel.CheckForUpdates);

        [RelayCommand(CanExecute = nameof(CanOpenCloudScreenshotLink))]
        private async Task OpenCloudScreenshotLink()
        {
            // The backend result either carries a share response or an error with a kind, handled
            // in the two branches below.
            var result = await _launcherBackendApi.GetScreenshotShareForApplication(_appModel.Id);

            if(result.IsSuccess)
            {
                var shareResponse = result.Value;

                // Only an absolute http or https URI is opened, through the shell so the default
                // browser handles it. A successful response with an empty or other string does
                // nothing and shows no message.
                if (!string.IsNullOrEmpty(shareResponse.String)
                    && Uri.TryCreate(shareResponse.String, UriKind.Absolute, out var shareUri)
                    && (shareUri.Scheme == Uri.UriSchemeHttp || shareUri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(new ProcessStartInfo(shareUri.AbsoluteUri) { UseShellExecute = true });
                }
            }
            else
            {
                string message = string.Empty;
                // Each error kind maps to a fixed German message. Unauthorized and TokenExpired
                // share one message, and unknown kinds get a generic one.
                switch (result.Error.ErrorKind)
                {
                    case BackendErrorKind.Unreachable:
                        message = "Der Server ist nicht erreichbar. Bittet stellen Sie sich, dass eine Internetvebindung besteht.";
                        break;
                    case BackendErrorKind.Unauthorized:
                    case BackendErrorKind.TokenExpired:
                        message = "Ihr Login ist abgelaufen. Bitte melden Sie sich ernuet an.";
                        break;
                    case BackendErrorKind.ApiError:
                        // The ApiError exception is optional; when it is absent, a fallback
                        // exception with the text "Api-Error" supplies the message.
                        message = result.Error.Exception.Or(new Exception("Api-Error")).Value.Message;
                        break;
                    default:
                        message = "Veim Versuch den Cloud-Screenshotordner zu öffne, ist ein unbekannte Fehler aufgetreten.";
                        break;
                }

                ModalBoxDialogs.ShowMessageModalBox(message, "Info", ModalBoxButtons.Yes, ModalBoxType.Info, "Bestätigen", "");
            }
        }

        /// <summary>
        /// The cloud link is offered only when the stored profile holds both a username and a
        /// password; either being null or empty disables the command.
        /// </summary>
        private bool CanOpenCloudScreenshotLink()
        {
            if(string.IsNullOrEmpty(_userProfile.NextcloudUsername) || string.IsNullOrEmpty(_userProfile.NextcloudPassword))
            {
                return false;
            }

            return true;
        }

        [RelayCommand(CanExecute = nameof(CanOpenLocalScreenshotFolder))]
        private void OpenLocalScreenshotFolder() => Process.Start("explorer.exe", _appModel.LocalScreenshotFolder);

        private bool CanOpenLocalScreenshotFolder()
        {
            if (string.IsNullOrEmpty(_appModel.LocalScreenshotFolder))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies state, size and revision from the model first, then rebuilds the views for the
        /// new state. Incomplete uses the same setup as Outdated, and any other state, such as New,
        /// leaves the views as they are.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            AppState = _appModel.State;
            SizeOnDisk = _appModel.SizeOnDisk;
            VersionNumber = _appModel.Revision;

            Action action = AppState switch
            {
                AppState.NotInstalled => SetupNotInstalled,
                AppState.Outdated => SetupOutDated,
                AppState.UptoDate => SetupUpToDate,
                AppState.Incomplete => SetupOutDated,
                _ => () => { }
            };

            // The setup methods create WPF controls, so they run on the UI thread through the
            // dispatcher even when the model raises StateChanged from a background task such as
            // Update.
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        private bool CanRunApplication()
        {
            // A bitwise test: running is allowed when the state shares a bit with Outdated or
            // UptoDate. An outdated app can therefore still be launched without updating first.
            return (_appModel.State & (AppState.Outdated | AppState.UptoDate)) != 0;
        }

        [RelayCommand(CanExecute = nameof(CanRunApplication))]
        private void RunApplication()
        {
            // A second click while the app runs brings the existing window forward instead of
            // starting another instance.
            if (isRunning)
            {
                _appModel.PullIntoForeground();
            }
            else
            {
                StartNewApplicationInstance();
            }
        }

        private void StartNewApplicationInstance()
        {
            InfoTextColor = TelnoriaColors.vGreen;
            InfoText = "Projekt wird ausgeführt...";
            // Set before Start, so IsBusy is already true while the app launches and install,
            // update and delete stay disabled.
            isRunning = true;

            try
            {
                // The profile's cloud credentials are handed to the started application.
                _appModel.Start(_userProfile.NextcloudUsername, _userProfile.NextcloudPassword);
            }
            catch (Exception ex)
            {
                // Start raises ApplicationExit before it rethrows, so isRunning is already cleared
                // and the next click starts again.
                InfoTextColor = TelnoriaColors.vLightGrey;
                InfoText = _appModel.Subtitle;

                ModalBoxDialogs.ShowMessageModalBox(ex.Message, "Fehler beim Projektstart", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
            }
        }

        /// <summary>
        /// Undoes what StartNewApplicationInstance set: the subtitle text in grey, and the running
        /// flag.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
            InfoTextColor = TelnoriaColors.vLightGrey;
            InfoText = _appModel.Subtitle;

            isRunning = false;
        }

        private bool CanUpdateApplication()
        {
            // Updating needs three things: the state shares a bit with Outdated or Incomplete, the
            // online mode is Online or OnlyAppUpdates, and no other operation is in progress.
            if ((_appModel.State & (AppState.Outdated | AppState.Incomplete)) != 0)
            {
                if (_onlineModeManager.OnlineMode == OnlineMode.Online || _onlineModeManager.OnlineMode == OnlineMode.OnlyAppUpdates)
                {
                    return !IsBusy;
                }
            }

            return false;
        }

        [RelayCommand(CanExecute = nameof(CanUpdateApplication))]
        private async Task UpdateApplication()
        {
            // Set for the whole update, so install and delete stay blocked while it runs.
            isUpdating = true;

            // Called from the options panel, this returns the card to its face view while the
            // update runs.
            SwitchContext();

            // The model does the download on a worker thread. Progress and errors reach this view
            // model through the UpdateProgressed and UpdateErrorOccured handlers below, not
            // through this await.
            await Task.Run(() => _appModel.Update());

            // Restores the subtitle that the progress handler overwrote.
            InfoText = _appModel.Subtitle;
            InfoTextColor = TelnoriaColors.vLightGrey;

            isUpdating = false;
        }

        /// <summary>
        /// Formats the downloaded byte count with the largest binary unit that keeps it below 1024.
        /// For example, 1536 bytes falls in the second branch: 1536 / 1024 = 1.5, and the "0"
        /// format rounds this to "2KB". 1610612736 bytes reaches the last branch, giving 1.5, shown
        /// as "1.5GB" because only gigabytes keep up to two decimals.
        /// </summary>
        private void OnUpdateProgress(object sender, long progress)
        {
            string progressText;

            if (progress < Math.Pow(1024, 1))
            {
                var display = progress / Math.Pow(1024, 0);
                progressText = $"{display:0}B heruntergeladen";
            }
            else if (progress < Math.Pow(1024, 2))
            {
                var display = progress / Math.Pow(1024, 1);
                progressText = $"{display:0}KB heruntergeladen";
            }
            else if (progress < Math.Pow(1024, 3))
            {
                var display = progress / Math.Pow(1024, 2);
                progressText = $"{display:0}MB heruntergeladen";
            }
            else
            {
                var display = progress / Math.Pow(1024, 3);
                progressText = $"{display:0.##}GB heruntergeladen";
            }

            InfoText = progressText;
            InfoTextColor = TelnoriaColors.vBlue;
        }

        private void OnUpdateErrorOccured(object sender, Exception exception)
        {
            // Resets the card text before the warning box, so the progress text does not stay on
            // screen after a failed download.
            InfoText = _appModel.Subtitle;
            InfoTextColor = TelnoriaColors.vLightGrey;

            ModalBoxDialogs.ShowMessageModalBox(exception.Message, "Fehler beim Herunterladen", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
        }

        private bool CanDeleteApplication()
        {
            // Deleting is allowed when the state has no NotInstalled bit and nothing else is
            // running.
            return (_appModel.State & AppState.NotInstalled) == 0 && !IsBusy;
        }

        [RelayCommand(CanExecute = nameof(CanDeleteApplication))]
        private async Task DeleteApplication()
        {
            // Set before anything else, so IsBusy blocks install and update for the whole
            // deletion.
            isDeleting = true;

            InfoText = "Anwendung wird gelöscht";
            InfoTextColor = TelnoriaColors.vRed;

            SwitchContext();

            // Delete runs off the UI thread. Its exceptions are caught here and shown, so the flag
            // reset and text restore below always run.
            await Task.Run(() =>
            {
                try
                {
                    _appModel.Delete();
                }
                catch (Exception ex)
                {
                    ModalBoxDialogs.ShowMessageModalBox(ex.Message, "Fehler beim Löschen", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
                }
            });

            InfoText = _appModel.Subtitle;
            InfoTextColor = TelnoriaColors.vLightGrey;

            isDeleting = false;
        }

        private bool CanInstallApplication()
        {
            // Unlike the other guards, this one needs the state to equal NotInstalled exactly, not
            // merely contain it.
            return _appModel.State == AppState.NotInstalled && !IsBusy;
        }

        [RelayCommand(CanExecute = nameof(CanInstallApplication))]
        private async Task InstallApplication()
        {
            // Set before the folder dialog opens, so IsBusy is true while the dialog is shown.
            // Each early return below clears it again.
            isInstalling = true;
            string path = string.Empty;

            using (System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fb.SelectedPath))
                {
                    // The install goes into a subfolder named after the app. For example,
                    // selecting D:\Apps for "Demo" gives D:\Apps\Demo.
                    path = Path.Combine(fb.SelectedPath, _appModel.FriendlyName);
                }
                else
                {
                    isInstalling = false;
                    return;
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                isInstalling = false;
                return;
            }

            SwitchContext();

            await Task.Run(() =>
            {
                try
                {
                    // The second argument is true when the online mode is Online or
                    // OnlyAppUpdates, the same modes that allow updates.
                    _appModel.Install(path, _onlineModeManager.OnlineMode == OnlineMode.Online || _onlineModeManager.OnlineMode == OnlineMode.OnlyAppUpdates);
                }
                catch (Exception ex)
                {
                    ModalBoxDialogs.ShowMessageModalBox(ex.Message, "Fehler beim Installieren", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
                }
            });

            InfoText = _appModel.Subtitle;
            InfoTextColor = TelnoriaColors.vLightGrey;

            isInstalling = false;
        }

        [RelayCommand]
        private void SwitchContext()
        {
            // A toggle. When the card face is not shown (the options panel, or no view yet), the
            // face is rebuilt for the current state. When the face is shown, the context button's
            // type decides which panel opens.
            if (CardView is not AppCardView)
            {
                switch (AppState)
                {
                    // New has no card setup, so the view is left as it is.
                    case AppState.New:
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
            else
            {
                // DefaultContextButton is placed on installed states and opens the manage panel.
                // CloudContextButton is placed on NotInstalled and opens the download panel.
                if (ContextButton is DefaultContextButton)
                {
                    SetupDefaultOptions();
                }
                else if (ContextButton is CloudContextButton)
                {
                    SetupDownloadOptions();
                }
            }
        }

        private void SetupNotInstalled()
        {
            SetupAppCardView();
            ContextButton = new CloudContextButton(this);
            // The button's command is bound by path name; the path resolves against the button's
            // data context.
            ContextButton.SetBinding(CloudContextButton.CommandProperty, nameof(SwitchContextCommand));
        }

        private void SetupOutDated()
        {
            // The boolean differs between the outdated and up-to-date setups; its meaning lies in
            // DefaultContextButton.
            ContextButton = new DefaultContextButton(this, true);
            ContextButton.SetBinding(DefaultContextButton.CommandProperty, nameof(SwitchContextCommand));

            SetupAppCardView();
        }

        private void SetupUpToDate()
        {
            ContextButton = new DefaultContextButton(this, false);
            ContextButton.SetBinding(DefaultContextButton.CommandProperty, nameof(SwitchContextCommand));

            SetupAppCardView();
        }

        private void SetupAppCardView()
        {
            // Bindings on the outgoing view are cleared before it is replaced, so it stops
            // reacting to this view model.
            if (CardView is not null)
            {
                System.Windows.Data.BindingOperations.ClearAllBindings(CardView);
            }

            // Clicking the card face runs the app, and the view's context-button slot follows
            // ContextButton through a binding.
            CardView = new AppCardView(this);
            CardView.SetBinding(AppCardView.AppViewClickedCommandProperty, nameof(RunApplicationCommand));
            // Because the slot is bound, a ContextButton assigned later, as in SetupNotInstalled,
            // still appears in this view.
            CardView.SetBinding(AppCardView.ContextButtonProperty, nameof(ContextButton));
        }

        private void SetupDownloadOptions()
        {
            if (CardView is not null)
            {
                System.Windows.Data.BindingOperations.ClearAllBindings(CardView);
            }

            // The download panel's command is InstallApplicationCommand, so its guard and the
            // folder dialog apply here.
            CardView = new AppDownloadOptionsView(this);
            CardView.SetBinding(AppDownloadOptionsView.DownloadCommandProperty, nameof(InstallApplicationCommand));
            CardView.SetBinding(AppDownloadOptionsView.ContextButtonProperty, nameof(ContextButton));

            // Replaced after the panel is bound, so the close button shows up through the
            // ContextButton binding. Its SwitchContext call then finds a non-card view and
            // rebuilds the face.
            ContextButton = new CloseContextButton(this);
            ContextButton.SetBinding(CloseContextButton.CommandProperty, nameof(SwitchContextCommand));
        }

        private void SetupDefaultOptions()
        {
            if (CardView is not null)
            {
                System.Windows.Data.BindingOperations.ClearAllBindings(CardView);
            }

            // The manage panel binds live to state, size and revision, so it updates when
            // OnStateChanged changes them, plus the delete and both screenshot commands.
            CardView = new AppDefaultOptionsView(this);
            CardView.SetBinding(AppDefaultOptionsView.AppStateProperty, nameof(AppState));
            CardView.SetBinding(AppDefaultOptionsView.SizeOnDiskProperty, nameof(SizeOnDisk));
            CardView.SetBinding(AppDefaultOptionsView.RevisionNumberProperty, nameof(VersionNumber));
            CardView.SetBinding(AppDefaultOptionsView.DeleteCommandProperty, nameof(DeleteApplicationCommand));
            CardView.SetBinding(AppDefaultOptionsView.ContextButtonProperty, nameof(ContextButton));
            CardView.SetBinding(AppDefaultOptionsView.LocalScreenshotCommandProperty, nameof(OpenLocalScreenshotFolderCommand));
            CardView.SetBinding(AppDefaultOptionsView.CloudScreenshotCommandProperty, nameof(OpenCloudScreenshotLinkCommand));

            ContextButton = new CloseContextButton(this);
            ContextButton.SetBinding(CloseContextButton.CommandProperty, nameof(SwitchContextCommand));
        }
    }
}
