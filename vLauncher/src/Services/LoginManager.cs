/*
 * Keeps the login state by caching the token and the user profile in two JSON files under
 * App.AppDataPath. The constructor restores both caches and decides IsLoggedIn from the last
 * connection test. LogIn fills the caches from a token response and raises LoginOccured; LogOut
 * deletes the files, resets both stores and raises LogoutOccured.
 */
using Serilog;
using System;
using System.IO;
using vLauncher.Helpers;
using vLauncher.Options;
using vLauncher.Services.Interfaces;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.Services;

internal class LoginManager : ILoginManagerv2
{
    private readonly static string tokenCachePath = Path.Combine(App.AppDataPath, "token.json");

    private readonly static string userProfileCachePath = Path.Combine(App.AppDataPath, "profile.json");

    private readonly IUserTokenStore _userTokenStore;
    private readonly IUserProfile _userProfile;

    public event EventHandler LoginOccured;
    public event EventHandler LogoutOccured;
    public bool IsLoggedIn { get; private set; }

    public LoginManager(IConnectionTester connectionTester, IUserTokenStore userTokenStore, IUserProfile userProfile)
    {
        _userTokenStore = userTokenStore;
        _userProfile = userProfile;

        _userTokenStore.LoadFromFile(tokenCachePath);
        _userProfile.LoadFromFile(userProfileCachePath);

        // The cached profile is refreshed only when both LB and STS were reachable.
        if(connectionTester.LastResult.LBReachable && connectionTester.LastResult.STSReachable)
        {
            _userProfile.Update();
        }

        // With internet and STS available, a login needs both a stored access token and a user id.
        // Otherwise a cached user id alone counts as logged in.
        if(connectionTester.LastResult.ConnectedToInternet && connectionTester.LastResult.STSReachable)
        {
            IsLoggedIn = !string.IsNullOrEmpty(_userTokenStore.AccessToken) &&
                         !string.IsNullOrEmpty(_userProfile.UserId);
        }
        else
        {
            IsLoggedIn = !string.IsNullOrEmpty(_userProfile.UserId);
        }
    }

    public void LogOut()
    {
        if(File.Exists(userProfileCachePath))
        {
            File.Delete(userProfileCachePath);
        }

        if(File.Exists(tokenCachePath))
        {
            File.Delete(tokenCachePath);
        }

        _userProfile.Reset();
        _userTokenStore.Reset();

        LogoutOccured?.Invoke(this, null);
    }

    public void LogIn(IdentityModel.Client.TokenResponse tokenResponse)
    {
        try
        {
            // An error response becomes an exception, so it takes the same path as a failing Init:
            // a warning box on the UI thread, after which the application shuts down.
            if(tokenResponse.IsError)
            {
                throw new Exception("Login Failed");
            }

            IsLoggedIn = true;

            // The token store is initialized before the profile, and LoginOccured fires only after
            // both have succeeded.
            _userTokenStore.Init(tokenResponse, tokenCachePath);

            _userProfile.Init(tokenResponse, userProfileCachePath);

            LoginOccured?.Invoke(this, null);
        }
        catch(Exception ex)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                ModalBoxDialogs.ShowMessageModalBox($"Fehler beim Anmeldevorgang: {ex.Message}", "Fehler", ModalBoxButtons.Yes, ModalBoxType.Warning, "Beenden", "");

                App.Current.Shutdown();
            });

            return;
        }
    }
}
