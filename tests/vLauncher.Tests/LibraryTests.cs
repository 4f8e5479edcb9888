using Microsoft.EntityFrameworkCore;
using vLauncher.Models;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;
using vLauncher.ViewModels;

namespace vLauncher.Tests;

public class LibraryTests
{
    private static async Task<LauncherTestHost> SignedInHostAsync()
    {
        var host = await LauncherTestHost.StartAsync();
        await host.SignInAsync();
        await host.StoreActiveProfileAsync((await host.Get<ILauncherBackendApi>().GetUserProfile()).Value);
        return host;
    }

    [Fact]
    public async Task LibrarySyncStoresGroupsApplicationsAndImagesAndKeepsInstallPaths()
    {
        await using var host = await SignedInHostAsync();
        await host.Get<AppGridViewModel>().SyncLibraryAsync();

        await using (var context = host.NewContext())
        {
            var profile = await context.UserProfiles.SingleAsync(user => user.IsActive);
            Assert.Equal(new[] { "demo-group", "pro-group" }, profile.Groups.Select(group => group.Id).OrderBy(id => id));
            var demoGroup = profile.Groups.Single(group => group.Id == "demo-group");
            Assert.Equal("file:///var/svn/telnoria/", demoGroup.SvnServerUri);
            Assert.Equal(new[] { "demo-app", "locked-app" }, demoGroup.Applications.Select(app => app.Id).OrderBy(id => id));
            var demoApp = demoGroup.Applications.Single(app => app.Id == "demo-app");
            Assert.Equal("A small demo application", demoApp.Subtitle);
            Assert.StartsWith(host.BaseUrl, demoApp.PreviewImage.Href);
            Assert.Equal(5, await context.Images.CountAsync());

            demoApp.InstallPath = Path.Combine(host.Folder, "Demo App");
            await context.SaveChangesAsync();
        }

        host.Data.Applications.Single(app => app.Id == "demo-app").Subtitle = "Changed on the server";
        host.Data.Groups.Single(group => group.Id == "demo-group").ApplicationIds.Remove("locked-app");
        host.Data.Users.Single(user => user.Id == "demo-user").GroupIds.Remove("pro-group");
        await host.Get<AppGridViewModel>().SyncLibraryAsync();

        await using (var context = host.NewContext())
        {
            var profile = await context.UserProfiles.SingleAsync(user => user.IsActive);
            Assert.Equal("demo-group", profile.Groups.Single().Id);
            var demoApp = profile.Groups.Single().Applications.Single();
            Assert.Equal("demo-app", demoApp.Id);
            Assert.Equal("Changed on the server", demoApp.Subtitle);
            Assert.Equal(Path.Combine(host.Folder, "Demo App"), demoApp.InstallPath);
            Assert.Equal(3, await context.Applications.CountAsync());
            Assert.Equal(5, await context.Images.CountAsync());
        }
    }

    [Fact]
    public async Task AppModelStoresItsInstallPathAndDeletesTheFolder()
    {
        await using var host = await SignedInHostAsync();
        await host.Get<AppGridViewModel>().SyncLibraryAsync();
        var unitOfWork = host.Get<IUnitOfWork>();
        var application = await unitOfWork.ApplicationManager.FindByIdAsync("pro-app");
        var model = new AppModel2(application!, unitOfWork.UserProfileManager.GetActiveUser()!, host.Get<ILauncherSvnClient>(), unitOfWork);
        Assert.Equal(AppState.NotInstalled, model.State);

        // Without a connection the install only records the folder (the checkout needs SharpSvn,
        // which runs on Windows only).
        var path = Path.Combine(host.Folder, "Pro Demo");
        model.Install(path, online: false);
        await using (var context = host.NewContext())
            Assert.Equal(path, (await context.Applications.FindAsync("pro-app"))!.InstallPath);

        // A working copy holds read-only files.
        Directory.CreateDirectory(Path.Combine(path, ".svn"));
        File.WriteAllText(Path.Combine(path, ".svn", "entries"), "12");
        File.SetAttributes(Path.Combine(path, ".svn", "entries"), FileAttributes.ReadOnly);
        model.Delete();

        Assert.False(Directory.Exists(path));
        Assert.Equal(AppState.NotInstalled, model.State);
        await using (var context = host.NewContext())
            Assert.Null((await context.Applications.FindAsync("pro-app"))!.InstallPath);
    }

    private sealed class AppPaths : IAppPathRepository
    {
        public string Path { get; set; } = string.Empty;
        public string GetAppPath(string appId) => Path;
        public void SetAppPath(string appId, string path) => Path = path;
        public void RemoveAppPath(string appId) => Path = string.Empty;
    }

    [Fact]
    public async Task StartHandsTheUploadCredentialsOverAsSeparateArguments()
    {
        await using var host = await SignedInHostAsync();
        await host.Get<AppGridViewModel>().SyncLibraryAsync();
        var unitOfWork = host.Get<IUnitOfWork>();
        var application = (await unitOfWork.ApplicationManager.FindByIdAsync("pro-app"))!;
        var model = new AppModel2(application, unitOfWork.UserProfileManager.GetActiveUser()!, host.Get<ILauncherSvnClient>(), unitOfWork);
        var exited = new SemaphoreSlim(0);
        model.ApplicationExit += (sender, args) => exited.Release();

        // Without an executable the start fails, and still reports the end of the run.
        application.InstallPath = Directory.CreateDirectory(Path.Combine(host.Folder, "Pro Demo")).FullName;
        Assert.ThrowsAny<Exception>(() => model.Start("demo", "secret"));
        Assert.True(exited.Wait(0));

        // The executable writes down the arguments it receives, one a line.
        var executable = Path.Combine(application.InstallPath, "Pro Demo.exe");
        File.WriteAllText(executable, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n");
        File.SetUnixFileMode(executable, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        const string password = "a \"quoted\" pass\\";
        string[] expected = ["FeatureLevel=Pro", $"UploadPassword={password}", "UploadUsername=demo"];

        model.Start("demo", password);
        Assert.True(await exited.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(expected, File.ReadAllLines(executable + ".args"));

        var paths = new AppPaths();
        var older = new AppModel(new AppInfo { Id = "pro-app", FeatureLevel = vCloudPublics.DTOs.FeatureLevel.Pro }, new SvnInfo(), host.Get<ILauncherSvnClient>(), paths);
        older.ApplicationExit += (sender, args) => exited.Release();
        paths.Path = application.InstallPath;
        older.Start("demo", password);
        Assert.True(await exited.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(expected, File.ReadAllLines(executable + ".args"));
    }

    [Fact]
    public async Task ScreenshotShareComesFromTheBackend()
    {
        await using var host = await SignedInHostAsync();

        var share = await host.Get<ILauncherBackendApi>().GetScreenshotShareForApplication("demo-app");

        Assert.Equal("https://share.example.org/s/demo-app-screenshots", share.Value.String);
    }
}
