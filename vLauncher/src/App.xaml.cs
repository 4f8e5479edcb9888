/*
 * Sets up the launcher's WPF application. The constructor makes sure the per-user data folder
 * exists, then builds a generic host whose container registers the named HTTP clients, the SQLite
 * database context, the pages, the view models and the services. Sign-in discovery and the backend
 * base URL come from configuration, or from the built-in default when none is set. On startup the
 * host is started and the main window is resolved from the container and shown. On exit the host
 * is stopped.
 */
using vCloudPublics;
using AutoMapper;
using CSharpFunctionalExtensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Windows;
using Microsoft.Extensions.Options;
using Serilog;
using vLauncher.Models.Database;
using vLauncher.Options;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.Services.Repositories;
using vLauncher.Services;
using vLauncher.ViewModels;
using vLauncher.Views;

namespace vLauncher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly IHost _host;
        /// <summary>
        /// Default server address, used when configuration has no TELNORIA_BASE_URL value. The same
        /// address feeds both the OpenID Connect discovery URL and the backend base URL.
        /// </summary>
        private const string BASE_URL = "https://lb.telnoria.example";
        /// <summary>
        /// Per-user roaming application data folder. It holds db.sqlite, which is registered below,
        /// and the constructor creates it.
        /// </summary>
        public static readonly string AppDataPath =  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telnoria");
        /// <summary>
        /// Lies under the user profile rather than under AppDataPath. Nothing in this class creates
        /// it.
        /// </summary>
        public static readonly string MainScreenshotDirectory =  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "TelnoriaScreenshots");
        /// <summary>
        /// Sits one level inside MainScreenshotDirectory, so creating this path with
        /// Directory.CreateDirectory would also create its parent.
        /// </summary>
        public static readonly string ThumbnailScreenshotDirectory =  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "TelnoriaScreenshots", "AutoThumbnails" );

        #region Constructor

        public App()
        {
            
            // Create app data folder if not exists
            if (!Directory.Exists(AppDataPath))
            {
                // If creation fails, the user only sees the exception message and construction
                // goes on, so the host is still built with the database file pointing into this
                // folder.
                try
                {
                    Directory.CreateDirectory(AppDataPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"{ex.Message}", "Kritischer Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            
            // CreateDefaultBuilder loads configuration that includes environment variables, which
            // is why context.Configuration below can read TELNORIA_BASE_URL.
            _host = Host.CreateDefaultBuilder()
                .ConfigureServices((context, services) =>
                {
                    // The environment variable TELNORIA_BASE_URL may point sign-in and backend at
                    // another server, such as the local stand-in.
                    var baseUrl = context.Configuration["TELNORIA_BASE_URL"] ?? BASE_URL;
                
                    // AutoMapper
                    services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());
                    
                    // Configure Http Client for Open ID Connect
                    services.AddHttpClient("OpenIdConnectClient")
                        .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler());
                        
                        // Configure Http Client for Launcher Backend API
                        services.AddHttpClient("LauncherBackendApi")
                        .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
                        {
                            AllowAutoRedirect = false
                        });
                    
                    // Configure Http Client for Cloud Resource Manager
                    services.AddHttpClient("CloudResourceManager")
                        .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler());
                        
                    // Registered as a singleton, so every consumer shares one instance for the
                    // host's lifetime.
                    services.AddSingleton<IUpdateService, UpdateService>();
                    
                    // Database
                    services.AddDbContext<ApplicationDbContext>(options => options.UseSqlite($"Filename={Path.Combine(AppDataPath, "db.sqlite")}"));
                            
                    // Pages and dialogs
                    services.AddSingleton<MainWindow>();
                    // MainWindow and its view model are singletons. The window is resolved once in
                    // OnStartup.
                    services.AddSingleton<MainWindowViewModel>();
                    // Login page
                    services.AddTransient<LogIn>();
                    // Transient registrations give a new instance on each resolution, so every
                    // login page or library page that is requested gets fresh view model state.
                    services.AddTransient<LoginPageViewModel>();
                    services.AddSingleton<IOpenIdConnectClient, OpenIdConnectClient>();
                    // Discovery uses the base address as it is, with no path added here.
                    services.Configure<OpenIdConnectClientOptions>(options => options.DiscoveryUrl = baseUrl);
                    
                    // Library page
                    services.AddScoped<ILauncherBackendApi, LauncherBackendApi>();
                    // This is the same baseUrl as the discovery URL, so one environment variable
                    // switches both sign-in and backend together.
                    services.Configure<LauncherBackendApiOptions>(options => options.BaseUrl = baseUrl);
                    services.AddTransient<Library>();
                    services.AddTransient<LibraryViewModel>();
                    services.AddTransient<AppGridViewModel>();
                    
                    // Services
                    services.AddSingleton<ILauncherSvnClient, LauncherSvnClient>();
                    services.AddSingleton<IAppPathRepository, AppPathRepository>();
                    services.AddSingleton<ILoginManagerv2, LoginManager>();
                    services.AddSingleton<IConnectionTester, ConnectionTester>();
                    services.AddSingleton<ISettings, Settings>();
                    services.AddSingleton<ICloudResourceManager, CloudResourceManager>();
                    services.AddSingleton<ISTSApi, STSApi>();
                    services.AddSingleton<ILBApi, LBApi>();
                    services.AddSingleton<IHttpClientProvider, HttpClientProvider>();
                    services.AddSingleton<IUserTokenStore, UserTokenStore>();
                    services.AddSingleton<IUserProfile, UserProfile_old>();
                    services.AddSingleton<IOnlineModeManager, OnlineModeManager>();
                    
                    
                    
                    
                    // New services
                    services.AddScoped<IUnitOfWork, UnitOfWork>();
                    // AddDbContext registers ApplicationDbContext as scoped by default. These
                    // scoped managers and the unit of work match that lifetime and share one
                    // context within a scope.
                    services.AddScoped<IUserProfileManager, UserProfileManager>();
                    services.AddScoped<IImageManager, ImageManager>();
                    services.AddScoped<IGroupManager, GroupManager>();
                    services.AddScoped<IApplicationManager, ApplicationManager>();
                    services.AddScoped<ITokenManager, TokenManager>();
                    

                })
                .ConfigureLogging(logging =>
                {
                    logging.AddConsole();
                })
                .Build();
            
        }

        #endregion

        #region Events

        /// <summary>
        /// Because this is async void, the framework does not wait for StopAsync; base.OnExit runs
        /// first and the host stops afterwards.
        /// </summary>
        protected override async void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            await _host.StopAsync();
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The host is started before any window is resolved, so hosted services are running
            // when the main window is shown.
            await _host.StartAsync();

            // Resolving the window also builds its constructor dependencies from the container.
            // GetRequiredService throws if MainWindow is not registered.
            var window = _host.Services.GetRequiredService<MainWindow>();

            window.Show();
        }

        #endregion

    }
}
