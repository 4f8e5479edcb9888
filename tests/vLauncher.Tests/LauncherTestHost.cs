using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using TelnoriaServer;
using vCloudPublics.DTOs;
using vLauncher.Models;
using vLauncher.Models.Database;
using vLauncher.Options;
using vLauncher.Profiles;
using vLauncher.Services;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.ViewModels;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace vLauncher.Tests;

/// <summary>
/// The stand-in server on a free loopback port, and the launcher's services joined as App does,
/// over a database in a temporary folder.
/// </summary>
internal sealed class LauncherTestHost : IAsyncDisposable
{
    private readonly WebApplication _server;

    public StandInData Data { get; }
    public string BaseUrl { get; }
    public string Folder { get; } = Directory.CreateTempSubdirectory("vlauncher-tests").FullName;
    public ServiceProvider Services { get; }

    private LauncherTestHost(StandInData data, WebApplication server, string baseUrl)
    {
        Data = data;
        _server = server;
        BaseUrl = baseUrl;

        var services = new ServiceCollection();
        services.AddAutoMapper(config => config.AddProfile<LauncherApiProfile>());
        services.AddHttpClient("OpenIdConnectClient");
        services.AddHttpClient("LauncherBackendApi")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { AllowAutoRedirect = false });
        services.AddDbContext<ApplicationDbContext>(options => options.UseSqlite($"Filename={Path.Combine(Folder, "db.sqlite")}"));
        services.AddSingleton<IOpenIdConnectClient, OpenIdConnectClient>();
        services.Configure<OpenIdConnectClientOptions>(options => options.DiscoveryUrl = baseUrl);
        services.AddScoped<ILauncherBackendApi, LauncherBackendApi>();
        services.Configure<LauncherBackendApiOptions>(options => options.BaseUrl = baseUrl);
        services.AddTransient<LoginPageViewModel>();
        services.AddTransient<AppGridViewModel>();
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddSingleton<ICloudResourceManager, CloudResourceManager>();
        // SharpSvn loads on Windows only: no test here reaches a Subversion call.
        services.AddSingleton<ILauncherSvnClient, LauncherSvnClient>();
        services.AddSingleton<ISettings, NoProxy>();
        services.AddSingleton<IOnlineModeManager>(new FixedOnlineMode(OnlineMode.Online));
        services.AddScoped<IUnitOfWork, UnitOfWork>();
        services.AddScoped<IUserProfileManager, UserProfileManager>();
        services.AddScoped<IImageManager, ImageManager>();
        services.AddScoped<IGroupManager, GroupManager>();
        services.AddScoped<IApplicationManager, ApplicationManager>();
        services.AddScoped<ITokenManager, TokenManager>();
        Services = services.BuildServiceProvider();
    }

    public static async Task<LauncherTestHost> StartAsync()
    {
        var data = StandInData.Load();
        var server = StandIn.Create(data, "http://127.0.0.1:0");
        await server.StartAsync();
        return new LauncherTestHost(data, server, server.Urls.First());
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// A fresh context on the same database, to read what was saved rather than what is tracked.
    /// </summary>
    public ApplicationDbContext NewContext() =>
        new(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite($"Filename={Path.Combine(Folder, "db.sqlite")}").Options);

    /// <summary>
    /// Sign-in as LoginPageViewModel runs it: the browser is played by an HttpClient that follows
    /// the authorize answer to the launcher's listener.
    /// </summary>
    public async Task<OpenIdToken> SignInAsync()
    {
        var authentication = await Get<IOpenIdConnectClient>().Authenticate();
        Assert.True(authentication.IsSuccess);

        var tokensTask = authentication.Value.RetrieveTokens();
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var authorizeAnswer = await browser.GetAsync(authentication.Value.AuthorizationRequestUrl);
        Assert.Equal(HttpStatusCode.Redirect, authorizeAnswer.StatusCode);

        // The listener starts on a worker thread; wait until it answers.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var callbackAnswer = await browser.GetAsync(authorizeAnswer.Headers.Location);
                Assert.Equal(HttpStatusCode.Accepted, callbackAnswer.StatusCode);
                break;
            }
            catch (HttpRequestException) when (attempt < 50)
            {
                await Task.Delay(100);
            }
        }

        var tokens = await tokensTask;
        Assert.True(tokens.IsSuccess);
        await Get<ITokenManager>().Store(tokens.Value);
        return tokens.Value;
    }

    /// <summary>
    /// What LoginPageViewModel does with the fetched profile before it shows the library.
    /// </summary>
    public async Task<UserProfile> StoreActiveProfileAsync(ReadUserProfileDTO profile)
    {
        var ensureUserProfileExists = typeof(LoginPageViewModel).GetMethod("EnsureUserProfileExists", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var userProfile = await (Task<UserProfile>)ensureUserProfileExists.Invoke(Get<LoginPageViewModel>(), [profile])!;
        var unitOfWork = Get<IUnitOfWork>();
        await unitOfWork.SaveChangesAsync();
        unitOfWork.UserProfileManager.SetActiveUser(userProfile);
        await unitOfWork.SaveChangesAsync();
        return userProfile;
    }

    public async ValueTask DisposeAsync()
    {
        await Services.DisposeAsync();
        await _server.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}

internal sealed class FixedOnlineMode(OnlineMode onlineMode) : IOnlineModeManager
{
    public OnlineMode OnlineMode => onlineMode;

    public event EventHandler? OnOnlineModeChanged { add { } remove { } }

    public void SwitchOnlineMode(OnlineMode mode) => throw new NotSupportedException();
}

internal sealed class NoProxy : ISettings
{
    public bool UseProxy { get; set; }
    public string? ProxyUrl { get; set; }
    public string? ProxyPort { get; set; }
    public string? ProxyUsername { get; set; }
    public string? ProxyPassword { get; set; }

    public void SaveToFile() => throw new NotSupportedException();
}
