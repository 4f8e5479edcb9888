/*
 * Drives the login page. Initialize checks the database for an active user profile and takes one
 * of three paths. With a profile, it navigates to the library. Without one, it either offers a
 * pending launcher update and then shuts the app down, or runs the OpenID Connect login. The login
 * authenticates, publishes the authorization URL, retrieves and stores tokens, and fetches the
 * user's profile from the launcher backend. It then creates or reuses the matching local profile
 * and its images, marks it active and navigates to the library. Any failure shows a warning dialog
 * and shuts the application down.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CSharpFunctionalExtensions;
using Microsoft.EntityFrameworkCore;
using vLauncher.Extensions;
using vLauncher.Helpers;
using vLauncher.Models;
using vLauncher.Models.Database;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.Services.Interfaces;

using vLauncher.Services;
using vLauncher.Services.Repositories;
using vLauncher.Views;
using vLauncher.Views.ModalBoxes;
using vCloudPublics.DTOs;
using Microsoft.Extensions.Hosting;


namespace vLauncher.ViewModels;

public partial class LoginPageViewModel : ObservableObject
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IMapper _mapper;
    private readonly ILauncherBackendApi _launcherBackendApi;
    private readonly IOpenIdConnectClient _openIdConnectClient;
    private readonly ITokenManager _tokenManager;
    private readonly IUpdateService _updateService;

    /// <summary>
    /// The toolkit generates a public AuthorizationUrl property with change notification from this
    /// field; LoginRoutine sets it.
    /// </summary>
    [ObservableProperty]
    private Uri? authorizationUrl;

    public LoginPageViewModel(
        IMapper mapper,
        IUnitOfWork unitOfWork,
        ILauncherBackendApi launcherBackendApi,
        IOpenIdConnectClient openIdConnectClient,
        ITokenManager tokenManager,
        IUpdateService updateService
    )
    {
        _unitOfWork = unitOfWork;
        _mapper = mapper;
        _launcherBackendApi = launcherBackendApi;
        _openIdConnectClient = openIdConnectClient;
        _tokenManager = tokenManager;
        _updateService = updateService;
    }
    
    /// <summary>
    /// Can be called directly, and the toolkit also exposes it as the generated InitializeCommand.
    /// </summary>
    [RelayCommand]
    public async Task Initialize()
    {
        var existingUserProfile = await _unitOfWork.UserProfileManager.Entities
            .FirstOrDefaultAsync(user => user.IsActive);
    
        // An existing active profile goes straight to the library whatever UpdateExists says; the
        // update prompt appears only when no profile is active.
        if (existingUserProfile == null && !_updateService.UpdateExists)
            {
            await LoginRoutine();
            }
            else if (existingUserProfile == null && _updateService.UpdateExists)
            {
            var messageBox = ModalBoxDialogs.ShowMessageModalBox("Es wurde ein Update für den Launcher gefunden.", "Update gefunden",ModalBoxButtons.YesNo, ModalBoxType.Info, "Abbrechen", "Jetzt updaten");
            // The app shuts down after the dialog whichever button is chosen; a Yes result starts
            // the updater UI first.
            if(messageBox == ModalBoxResult.Yes)
            {
            	_updateService.LaunchUpdaterUI();
            }
            App.Current.Shutdown();
        }
        else
        {
            MainWindow.Instance.Navigate<Library>();
        }
    }

    private async Task LoginRoutine()
    {
    	var result = await _openIdConnectClient.Authenticate();
    	if (result.IsFailure)
    	{
    		// The error's exception is optional: its message is appended when present, otherwise
    		// an empty string is added.
    		ModalBoxDialogs.ShowMessageModalBox("Es ist ein Fehler beim Loginversuch aufgetreten. " + result.Error.Exception.Match(e => e.Message, () => string.Empty), "Loginfehler", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
    		App.Current.Shutdown();
    		return;
    	}

    	var authenticationInfo = result.Value;
    	// Set before awaiting RetrieveTokens, so the change notification goes out while token
    	// retrieval is still pending.
    	AuthorizationUrl = new Uri(authenticationInfo.AuthorizationRequestUrl);

    	var retrieveTokensResult = await authenticationInfo.RetrieveTokens();
    	if (!retrieveTokensResult.IsSuccess)
    	{
    		ModalBoxDialogs.ShowMessageModalBox("Es ist ein Fehler beim Loginversuch aufgetreten. " + retrieveTokensResult.Error.Exception.Match(e => e.Message, () => string.Empty), "Loginfehler", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
    		App.Current.Shutdown();
    		return;
    	}

    	var tokens = retrieveTokensResult.Value;
    	// Tokens are stored before the profile request, so they remain stored even when that
    	// request fails.
    	await _tokenManager.Store(tokens);

    	var userInfo = await _launcherBackendApi.GetUserProfile();
    	if (userInfo.IsSuccess)
    	{
    		await HandleUserLogin(tokens, userInfo.Value);
    	}
    	else
    	{
    		// Falls back to a new exception when the error carries none, so the dialog always has
    		// a message to show.
    		await HandleUnexpectedError(userInfo.Error.Exception.GetValueOrDefault(new Exception("Unalbe to retrieve user profile.")));
    	}
	}

    private async Task HandleUserLogin(OpenIdToken tokens, ReadUserProfileDTO userProfileDto)
    {
        // The first save writes a newly created profile and its images before SetActiveUser runs;
        // the second save writes the activation.
        var userProfile = await EnsureUserProfileExists(userProfileDto);
        await _unitOfWork.SaveChangesAsync();
        _unitOfWork.UserProfileManager.SetActiveUser(userProfile);
        await _unitOfWork.SaveChangesAsync();
        MainWindow.Instance.Navigate<Library>();
    }

    private async Task HandleUnexpectedError(Exception ex)
    {
        ModalBoxDialogs.ShowMessageModalBox("Es ist ein unerwarteter Fehler bim Loginversuch aufgetreten. " + ex.Message, "Loginfehler", ModalBoxButtons.Yes, ModalBoxType.Warning, "Ok", "");
        App.Current.Shutdown();
    }

    /// <summary>
    /// A stored profile with the DTO's Id is returned as it is, without being updated from the DTO.
    /// Otherwise a new profile is mapped and passed to CreateAsync, and saving is left to the
    /// caller.
    /// </summary>
    private async Task<UserProfile> EnsureUserProfileExists(ReadUserProfileDTO userProfileDTO)
    {
        var userProfile = await _unitOfWork.UserProfileManager.FindByIdAsync(userProfileDTO.Id);

        if (userProfile != null)
        {
            return userProfile;
        }

        userProfile = _mapper.Map<UserProfile>(userProfileDTO);

        // Mapped images are swapped for stored ones with the same Id, so an image already in the
        // database is reused instead of a second copy with that Id.
        userProfile.BackgroundImage = await EnsureImageIsTracked(userProfile.BackgroundImage);
        userProfile.ProfileImage = await EnsureImageIsTracked(userProfile.ProfileImage);

        await _unitOfWork.UserProfileManager.CreateAsync(userProfile);
        return userProfile;
    }

    private async Task<Image?> EnsureImageIsTracked(Image? image)
    {
        // Null stays null. Otherwise the stored image with the same Id is returned, and the mapped
        // instance is kept only when none is found. Example: a mapped image with Id 7 that is
        // already stored returns the stored entity, while one with Id 8 that is not stored returns
        // the mapped object itself.
        return image == null ? null : await _unitOfWork.ImageManager.FindByIdAsync(image.Id) ?? image;
    }

   
}
