using vLauncher.Services.Interfaces;

namespace vLauncher.ViewModels;

/// <summary>
/// Shows the profile image; the button opens the profile panel.
/// </summary>
public class ProfileButtonViewModel : ViewModelBase
{
    private readonly IUserProfile _userProfile;
    private readonly ICloudResourceManager _resourceManager;
    private string? profileImagePath;

    public ProfileButtonViewModel(ProfilePanelViewModel profilePanel, IUserProfile userProfile, ICloudResourceManager resourceManager)
    {
        ProfilePanel = profilePanel;
        _userProfile = userProfile;
        _resourceManager = resourceManager;
        // Not awaited; ProfileImagePath stays null until the lookup finishes and raises
        // PropertyChanged.
        UpdateProfileImage();
    }

    public ProfilePanelViewModel ProfilePanel { get; }

    public string? ProfileImagePath
    {
        get => profileImagePath;
        // Equal strings raise no PropertyChanged.
        private set
        {
            if (profileImagePath != value)
            {
                profileImagePath = value;
                RaisePropertyChanged(nameof(ProfileImagePath));
            }
        }
    }

    /// <summary>
    /// A null or empty id skips the lookup, leaving the path null.
    /// </summary>
    private async void UpdateProfileImage()
    {
        if (string.IsNullOrEmpty(_userProfile.ProfileImageId))
            return;

        ProfileImagePath = await _resourceManager.GetImagePathAsync(_userProfile.ProfileImageId);
    }
}
