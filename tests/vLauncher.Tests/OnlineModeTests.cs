/*
 * Tests that OnlineModeManager takes its starting mode from the connection tester's last result
 * and the token store, and that a switch never goes beyond what that result allows. They also
 * check that the change event fires only when the mode really changes. The two stubs fix those
 * inputs, and Manager builds one from four booleans. The last test runs the real ConnectionTester
 * against the test host.
 */
using Microsoft.Extensions.Configuration;
using IdentityModel.Client;
using vLauncher.Services;
using vLauncher.Services.Interfaces;

namespace vLauncher.Tests;

public class OnlineModeTests
{
    /// <summary>
    /// Gives the same fixed result through both LastResult and TestConnection, so the manager sees
    /// one answer whichever member it reads.
    /// </summary>
    private sealed class LastConnection(ConnectionResult result) : IConnectionTester
    {
        public ConnectionResult LastResult => result;

        public ConnectionResult TestConnection() => result;
    }

    private sealed class TokenStore(bool isValid) : IUserTokenStore
    {
        public string? AccessToken => isValid ? "token" : null;
        public bool IsValid => isValid;
        public void LoadFromFile(string path) { }
        public void Init(TokenResponse tokenResponse, string path) { }
        public void Reset() { }
    }

    /// <summary>
    /// The first three flags become the ConnectionResult in the order internet, LB, STS; the fourth
    /// decides whether the token store reports a valid token.
    /// </summary>
    private static OnlineModeManager Manager(bool internet, bool lb, bool sts, bool validToken) =>
        new(new LastConnection(new ConnectionResult(internet, lb, sts)), new TokenStore(validToken));

    [Fact]
    public void StartingModeFollowsTheLastConnectionTestAndTheToken()
    {
        // Offline comes only from missing internet. With internet, a missing LB, a missing STS or
        // an invalid token each leaves OnlyAppUpdates, and only all four true give Online.
        Assert.Equal(OnlineMode.Offline, Manager(false, true, true, true).OnlineMode);
        Assert.Equal(OnlineMode.OnlyAppUpdates, Manager(true, false, true, true).OnlineMode);
        Assert.Equal(OnlineMode.OnlyAppUpdates, Manager(true, true, false, true).OnlineMode);
        Assert.Equal(OnlineMode.OnlyAppUpdates, Manager(true, true, true, false).OnlineMode);
        Assert.Equal(OnlineMode.Online, Manager(true, true, true, true).OnlineMode);
    }

    [Fact]
    public void SwitchingRefusesWhatTheConnectionCannotCarryAndReportsRealChanges()
    {
        var withoutInternet = Manager(false, true, true, true);
        withoutInternet.SwitchOnlineMode(OnlineMode.OnlyAppUpdates);
        Assert.Equal(OnlineMode.Offline, withoutInternet.OnlineMode);

        var withoutBackend = Manager(true, false, true, true);
        withoutBackend.SwitchOnlineMode(OnlineMode.Online);
        Assert.Equal(OnlineMode.OnlyAppUpdates, withoutBackend.OnlineMode);

        var online = Manager(true, true, true, true);
        // Online to Offline counts one, a second Offline changes nothing and counts none, and
        // Offline back to Online counts one, so 2 in all.
        var changes = 0;
        online.OnOnlineModeChanged += (sender, args) => changes++;
        online.SwitchOnlineMode(OnlineMode.Offline);
        online.SwitchOnlineMode(OnlineMode.Offline);
        online.SwitchOnlineMode(OnlineMode.Online);
        Assert.Equal(OnlineMode.Online, online.OnlineMode);
        Assert.Equal(2, changes);
    }

    [Fact]
    public async Task ConnectionTesterCountsAFailedPingAsUnreachable()
    {
        await using var host = await LauncherTestHost.StartAsync();
        IConfiguration Pointing(string url) =>
            new ConfigurationBuilder().AddInMemoryCollection([new("TELNORIA_BASE_URL", url)]).Build();
        var httpClientProvider = new HttpClientProvider(host.Get<IHttpClientFactory>());
        // Port 1 on loopback has no listener, while STS points at the live host, so only the LB
        // side can fail.
        var lbApi = new LBApi(httpClientProvider, new TokenStore(false), Pointing("http://127.0.0.1:1"));
        var stsApi = new STSApi(httpClientProvider, Pointing(host.BaseUrl));

        // LastResult is read without calling TestConnection, so the assertions rely on the
        // constructor having run a test.
        var result = new ConnectionTester(lbApi, stsApi).LastResult;

        Assert.False(result.LBReachable);
        Assert.True(result.STSReachable);
    }
}
