/*
 * Builds the library screen's state. The constructor takes an app grid view model and creates the
 * logo, launcher info, profile panel and profile button view models, passing each one the models
 * it depends on. When the grid raises AppGridReady, the same args are passed on through
 * LibraryViewModelReady. SyncCommand runs SyncApp on every application in the grid, and can run
 * only while a connection test reports both LB and STS reachable. The background image path is
 * fetched from the user profile's BackgroundImageId after construction starts, and it is announced
 * through a property change notification when it arrives.
 */
using vLauncher.Commands;
using vLauncher.Models.Database;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.Services.Interfaces;
using System.Windows.Input;

namespace vLauncher.ViewModels
{
    public class LibraryViewModel : ViewModelBase
    {
    	/// <summary>
    	/// Read by UpdateBackgroundImage for the background image id, and also passed to the
    	/// profile button view model.
    	/// </summary>
    	private readonly IUserProfile _userProfile;
    	private readonly ICloudResourceManager _resourceManager;
    	
    	private AppGridViewModel appGrid;
    	/// <summary>
    	/// Queried again each time CanSyncLauncher runs.
    	/// </summary>
    	private readonly IConnectionTester _connectionTester;
    	
    	private LogoElementViewModel logoViewModel;
    	private LauncherInfoViewModel launcherInfo;
    	private ProfileButtonViewModel profileButtonViewModel;
    	private ProfilePanelViewModel profilePanelViewModel;
    	private string backgroundImagePath;
    	private ICommand syncCommand;
    	/// <summary>
    	/// Every property here uses the same pattern: the private setter stores the value and
    	/// raises PropertyChanged with the property's name only when the value differs from the
    	/// stored one. Assigning the same value again raises nothing.
    	/// </summary>
    	public AppGridViewModel AppGrid
    	{
    		get
    		{
    			return appGrid;
    		}
    		private set
    		{
    			if (appGrid != value)
    			{
    				appGrid = value;
    				RaisePropertyChanged("AppGrid");
    			}
    		}
    	}
    	public LogoElementViewModel LogoViewModel
    	{
    		get
    		{
    			return logoViewModel;
    		}
    		private set
    		{
    			if (logoViewModel != value)
    			{
    				logoViewModel = value;
    				RaisePropertyChanged("LogoViewModel");
    			}
    		}
    	}
    	public LauncherInfoViewModel LauncherInfo
    	{
    		get
    		{
    			return launcherInfo;
    		}
    		private set
    		{
    			if (launcherInfo != value)
    			{
    				launcherInfo = value;
    				RaisePropertyChanged("LauncherInfo");
    			}
    		}
    	}
    	public ProfileButtonViewModel ProfileButtonViewModel
    	{
    		get
    		{
    			return profileButtonViewModel;
    		}
    		private set
    		{
    			if (profileButtonViewModel != value)
    			{
    				profileButtonViewModel = value;
    				RaisePropertyChanged("ProfileButtonViewModel");
    			}
    		}
    	}
    	public ProfilePanelViewModel ProfilePanelViewModel
    	{
    		get
    		{
    			return profilePanelViewModel;
    		}
    		private set
    		{
    			if (profilePanelViewModel != value)
    			{
    				profilePanelViewModel = value;
    				RaisePropertyChanged("ProfilePanelViewModel");
    			}
    		}
    	}
    	
    	/// <summary>
    	/// Stays null until UpdateBackgroundImage finishes. It also stays null when the profile has
    	/// no background image id.
    	/// </summary>
    	public string BackgroundImagePath
    	{
    		get
    		{
    			 return backgroundImagePath;
    			 }
    		private set
    		{
    			if (backgroundImagePath != value)
    			{
    				backgroundImagePath = value;
    				RaisePropertyChanged("BackgroundImagePath");
    			}
    		}
    	}
    	
    	public ICommand SyncCommand
    	{
    		get
    		{
    			return syncCommand;
    		}
    		private set
    		{
    			if (syncCommand != value)
    			{
    				syncCommand = value;
    				RaisePropertyChanged("SyncCommand");
    			}
    		}
    	}
    	public event EventHandler LibraryViewModelReady;
        public LibraryViewModel(ILoginManagerv2 loginManager, IUserProfile userProfile, ISettings proxySettings, ILBApi lbApi, IConnectionTester connectionTester, IAppPathRepository appPathRepository, ICloudResourceManager resourceManager, IOnlineModeManager onlineModeManager, AppGridViewModel appGridViewModel)
        {
			AppGrid = appGridViewModel;
			// Forwards grid readiness to LibraryViewModelReady with the grid's own args, but with
			// this view model as the sender instead of the grid.
			AppGrid.AppGridReady += (sender, args) =>
   			{
   				LibraryViewModelReady.Invoke(this, args);
			};
     
     		_connectionTester = connectionTester;
     
            _userProfile = userProfile;
            _resourceManager = resourceManager;
            
            // LauncherInfo must exist before LogoViewModel, and ProfilePanelViewModel before
            // ProfileButtonViewModel, because each is passed into the next constructor.
            LauncherInfo = new LauncherInfoViewModel();
            LogoViewModel = new LogoElementViewModel(LauncherInfo);
            ProfilePanelViewModel = new ProfilePanelViewModel(loginManager, proxySettings, connectionTester);
            ProfileButtonViewModel = new(ProfilePanelViewModel, _userProfile, resourceManager);
            SyncCommand = new Command(SyncLauncher, CanSyncLauncher);
            
            // Not awaited, so the constructor returns while the image path is still being fetched.
            // The setter's change notification announces the path once it arrives.
            UpdateBackgroundImage();
        }
        
        // Used by Command "SyncCommand"
        private void SyncLauncher()
        {
        	// Sync button
        	foreach (var app in AppGrid.Applications)
   			{
   				app.SyncApp();
   		 	}
        }

        /// <summary>
        /// True only when the LBReachable and STSReachable flags are both set and AppGrid is not
        /// null. Each flag is read from its own TestConnection call.
        /// </summary>
        private bool CanSyncLauncher()
        {
            // Sync Button sync only if backend and sts is up and running!
            return (_connectionTester.TestConnection().LBReachable && _connectionTester.TestConnection().STSReachable && AppGrid != null);
        }

        public string Title => "MADE BY TELNORIA";
        
        private async void UpdateBackgroundImage()
    	{
        	// A null or empty id leaves BackgroundImagePath unchanged, and no image request is
        	// made.
        	if (string.IsNullOrEmpty(_userProfile.BackgroundImageId))
			{
        		return;
        	}
        
        	// Retrieve the image path asynchronously
        	BackgroundImagePath = await _resourceManager.GetImagePathAsync(_userProfile.BackgroundImageId);
    	}
    }
}
