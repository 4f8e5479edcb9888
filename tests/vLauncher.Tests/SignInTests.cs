using System.Net;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using vLauncher.Models;
using vLauncher.Services.Interfaces;

namespace vLauncher.Tests;

public class SignInTests
{
    [Fact]
    public async Task SignInStoresTokensAndTheActiveProfileWithItsImages()
    {
        await using var host = await LauncherTestHost.StartAsync();

        var tokens = await host.SignInAsync();
        var profile = await host.Get<ILauncherBackendApi>().GetUserProfile();
        Assert.True(profile.IsSuccess);
        await host.StoreActiveProfileAsync(profile.Value);

        await using var context = host.NewContext();
        Assert.Equal(tokens.AccessToken, (await context.Tokens.SingleAsync()).AccessToken);
        var stored = await context.UserProfiles.SingleAsync(user => user.IsActive);
        Assert.Equal("demo-user", stored.Id);
        Assert.Equal("demo", stored.NextcloudUsername);
        // The ids are sorted before comparing, so the order in which images were stored does not
        // matter.
        Assert.Equal(new[] { "background", "profile" }, await context.Images.Select(image => image.Id).OrderBy(id => id).ToArrayAsync());
        Assert.StartsWith(host.BaseUrl, (await context.Images.FindAsync("profile"))!.Href);
    }

    [Fact]
    public async Task SignInAgainReusesTheStoredProfileAndKeepsOneActive()
    {
        await using var host = await LauncherTestHost.StartAsync();
        await host.SignInAsync();
        var profile = (await host.Get<ILauncherBackendApi>().GetUserProfile()).Value;
        await host.StoreActiveProfileAsync(profile);

        var unitOfWork = host.Get<vLauncher.Services.Repositories.Interfaces.IUnitOfWork>();
        // A second active profile is saved straight through the unit of work. Storing the demo
        // profile again must then clear it, because SingleAsync below throws if two profiles are
        // active.
        var other = new vLauncher.Models.Database.UserProfile { Id = "other-user", IsActive = true };
        await unitOfWork.UserProfileManager.CreateAsync(other);
        await unitOfWork.SaveChangesAsync();
        await host.StoreActiveProfileAsync(profile);

        await using var context = host.NewContext();
        Assert.Equal("demo-user", (await context.UserProfiles.SingleAsync(user => user.IsActive)).Id);
    }

    [Fact]
    public async Task SignInFailuresComeBackAsErrorsAndAFailedDiscoveryIsAskedAgain()
    {
        await using var host = await LauncherTestHost.StartAsync();
        // Binding to port 0 lets the system pick a free port. Stopping the listener at once leaves
        // nothing answering at that address for the first attempt.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        var client = new vLauncher.Services.OpenIdConnectClient(host.Get<IHttpClientFactory>(),
            Microsoft.Extensions.Options.Options.Create(new vLauncher.Options.OpenIdConnectClientOptions { DiscoveryUrl = url }), host.Get<AutoMapper.IMapper>());

        // The sign-in service is down at the first attempt and up at the second.
        Assert.True((await client.Authenticate()).IsFailure);
        await using var server = TelnoriaServer.StandIn.Create(host.Data, url);
        await server.StartAsync();
        var authentication = await client.Authenticate();
        Assert.True(authentication.IsSuccess);

        // Another program holds the redirect port, so the listener cannot start.
        var redirectPort = new TcpListener(IPAddress.IPv6Any, 44338) { Server = { DualMode = true } };
        // IPv6Any with DualMode takes the port for IPv4 and IPv6 alike, so the redirect listener
        // cannot bind it on either.
        redirectPort.Start();
        try
        {
            // The failure to listen comes back as an error of kind Unknown, not as an exception.
            Assert.Equal(OpenIdErrorKind.Unknown, (await authentication.Value.RetrieveTokens()).Error.ErrorKind);
        }
        finally
        {
            // Stopping in finally frees the port even when the assertion fails, so later tests can
            // use it.
            redirectPort.Stop();
        }
    }

    [Fact]
    public async Task AnExpiredTokenIsRefreshedOnceAfterThe401AndTheCallRetried()
    {
        await using var host = await LauncherTestHost.StartAsync();
        // A lifetime of 0 makes the issued token expired at once. Raising it to 60 afterwards
        // makes the refreshed token valid, which the IsValid check below needs.
        host.Data.TokenLifetimeSeconds = 0;
        var expiredAccessToken = (await host.SignInAsync()).AccessToken;
        host.Data.TokenLifetimeSeconds = 60;

        // The expired token draws a 401. The assertions below check that the call still succeeds
        // and that a new access token replaced the old one in the database.
        var groups = await host.Get<ILauncherBackendApi>().GetAllGroupsForUser();

        Assert.True(groups.IsSuccess);
        Assert.Equal(new[] { "demo-group", "pro-group" }, groups.Value.Select(group => group.Id));
        await using var context = host.NewContext();
        var stored = await context.Tokens.SingleAsync();
        Assert.NotEqual(expiredAccessToken, stored.AccessToken);
        Assert.True(stored.IsValid);
    }

    [Fact]
    public async Task BackendErrorsMapToTheirKinds()
    {
        await using var host = await LauncherTestHost.StartAsync();
        var backend = host.Get<ILauncherBackendApi>();

        // No stored token: nothing is sent.
        var withoutToken = await backend.GetUserProfile();
        Assert.Equal(BackendErrorKind.TokenExpired, withoutToken.Error.ErrorKind);

        await host.SignInAsync();
        // An unknown application id gives ApiError, and the error carries an exception whose
        // message is not empty.
        var unknownApplication = await backend.GetApplication("no-such-app");
        Assert.Equal(BackendErrorKind.ApiError, unknownApplication.Error.ErrorKind);
        Assert.False(string.IsNullOrEmpty(unknownApplication.Error.Exception.Value.Message));

        // A refresh the sign-in service refuses ends as TokenExpired.
        host.Data.TokenLifetimeSeconds = 0;
        await host.SignInAsync();
        host.Data.ClientSecret = "changed";
        var refused = await backend.GetAllGroupsForUser();
        Assert.Equal(BackendErrorKind.TokenExpired, refused.Error.ErrorKind);

        // A server that does not answer.
        var unreachable = new vLauncher.Services.LauncherBackendApi(host.Get<IHttpClientFactory>(),
            Microsoft.Extensions.Options.Options.Create(new vLauncher.Options.LauncherBackendApiOptions { BaseUrl = "http://127.0.0.1:1" }),
            host.Get<ITokenManager>(), host.Get<vLauncher.Services.Repositories.Interfaces.IUserProfileManager>());
        // Nothing answers on port 1, so the request fails in transport; that is reported as
        // Unknown with the exception kept.
        var failed = await unreachable.GetUserProfile();
        Assert.Equal(BackendErrorKind.Unknown, failed.Error.ErrorKind);
        Assert.True(failed.Error.Exception.HasValue);
    }

    /// <summary>
    /// Always logged in, with events that do nothing and LogIn and LogOut throwing, so the sign-out
    /// test only passes if EndSessionAsync calls neither.
    /// </summary>
    private sealed class SignedIn : ILoginManagerv2
    {
        public event EventHandler? LoginOccured { add { } remove { } }
        public event EventHandler? LogoutOccured { add { } remove { } }
        public bool IsLoggedIn => true;
        public void LogIn(IdentityModel.Client.TokenResponse tokenResponse) => throw new NotSupportedException();
        public void LogOut() => throw new NotSupportedException();
    }

    [Fact]
    public async Task SignOutEndsTheStoredSession()
    {
        await using var host = await LauncherTestHost.StartAsync();
        await host.SignInAsync();
        await host.StoreActiveProfileAsync((await host.Get<ILauncherBackendApi>().GetUserProfile()).Value);
        var unitOfWork = host.Get<vLauncher.Services.Repositories.Interfaces.IUnitOfWork>();

        // The checks below show that ending the session leaves no active profile and no stored
        // token.
        await new vLauncher.ViewModels.MainWindowViewModel(new SignedIn(), unitOfWork, host.Get<ITokenManager>()).EndSessionAsync();

        await using var context = host.NewContext();
        Assert.False(await context.UserProfiles.AnyAsync(user => user.IsActive));
        Assert.False(await context.Tokens.AnyAsync());
        // After sign-out, backend calls fail as TokenExpired, just as when no token was ever
        // stored.
        Assert.Equal(BackendErrorKind.TokenExpired, (await host.Get<ILauncherBackendApi>().GetUserProfile()).Error.ErrorKind);
    }

    [Fact]
    public async Task ProfileCacheIsFilledFromTheBackendOnceSignedInAndKept()
    {
        await using var host = await LauncherTestHost.StartAsync();
        var cachePath = Path.Combine(host.Folder, "profile.json");
        // The cache file does not exist yet, so loading leaves UserId null. After sign-in the same
        // object has BackgroundImageId set without a second load.
        var profile = new vLauncher.Services.UserProfile_old(host.Get<ILauncherBackendApi>());
        profile.LoadFromFile(cachePath);
        Assert.Null(profile.UserId);

        await host.SignInAsync();
        Assert.Equal("background", profile.BackgroundImageId);

        // The tokens are removed before ProfileImageId is read, so the value has to come from the
        // cache file rather than from the backend.
        var restored = new vLauncher.Services.UserProfile_old(host.Get<ILauncherBackendApi>());
        restored.LoadFromFile(cachePath);
        await host.Get<ITokenManager>().Remove();
        Assert.Equal("profile", restored.ProfileImageId);
    }

    [Fact]
    public async Task TokenManagerWithoutATokenFailsToGiveOrRefreshIt()
    {
        await using var host = await LauncherTestHost.StartAsync();
        var tokenManager = host.Get<ITokenManager>();

        // With no stored token, reading one fails, and a refresh fails with kind Unknown.
        Assert.True(tokenManager.GetAccessToken().IsFailure);
        Assert.Equal(OpenIdErrorKind.Unknown, (await tokenManager.RefreshTokens()).Error.ErrorKind);
    }
}
