using IdentityModel.Client;
using System.IO;
using System.Text.Json;
using vCloudPublics.DTOs;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// The older profile cache, kept in profile.json and refreshed from the backend.
/// </summary>
internal class UserProfile_old : IUserProfile
{
    private readonly ILauncherBackendApi _launcherBackendApi;
    private ReadUserProfileDTO? profile;
    private string? cachePath;

    public UserProfile_old(ILauncherBackendApi launcherBackendApi)
    {
        _launcherBackendApi = launcherBackendApi;
    }

    public string? UserId => Profile?.Id;
    public string? ProfileImageId => Profile?.ProfileImageId;
    public string? BackgroundImageId => Profile?.BackgroundImageId;
    public string? NextcloudUsername => Profile?.NextcloudUsername;
    public string? NextcloudPassword => Profile?.NextcloudPassword;

    /// <summary>
    /// An empty cache is filled from the backend when read, so a user who signs in after the
    /// start is seen without a restart.
    /// </summary>
    private ReadUserProfileDTO? Profile
    {
        get
        {
            if (profile is null)
                Update();
            return profile;
        }
    }

    public void LoadFromFile(string path)
    {
        cachePath = path;
        if (File.Exists(path))
            profile = JsonSerializer.Deserialize<ReadUserProfileDTO>(File.ReadAllText(path));
    }

    public void Init(TokenResponse tokenResponse, string path)
    {
        cachePath = path;
        Update();
    }

    /// <summary>
    /// Keeps the cached profile when the backend does not answer.
    /// </summary>
    public void Update()
    {
        // Task.Run leaves the caller's synchronization context, so waiting here cannot deadlock
        // the UI thread.
        var result = Task.Run(() => _launcherBackendApi.GetUserProfile()).GetAwaiter().GetResult();
        if (result.IsFailure)
            return;

        profile = result.Value;
        if (cachePath is not null)
            File.WriteAllText(cachePath, JsonSerializer.Serialize(profile));
    }

    public void Reset()
    {
        profile = null;
    }
}
