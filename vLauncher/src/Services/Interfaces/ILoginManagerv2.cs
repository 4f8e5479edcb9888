/*
 * Tracks whether a user is logged in and raises events on login and logout.
 */
using IdentityModel.Client;

namespace vLauncher.Services.Interfaces;

public interface ILoginManagerv2
{
    event EventHandler LoginOccured;
    event EventHandler LogoutOccured;

    bool IsLoggedIn { get; }

    void LogIn(TokenResponse tokenResponse);

    void LogOut();
}
