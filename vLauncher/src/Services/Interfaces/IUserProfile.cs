/*
 * Profile fields of the signed-in user, which can be loaded from a cache file, initialised after
 * login, refreshed or cleared.
 */
using IdentityModel.Client;

namespace vLauncher.Services.Interfaces;

public interface IUserProfile
{
    string? UserId { get; }
    string? ProfileImageId { get; }
    string? BackgroundImageId { get; }
    string? NextcloudUsername { get; }
    string? NextcloudPassword { get; }

    void LoadFromFile(string path);

    void Init(TokenResponse tokenResponse, string path);

    void Update();

    void Reset();
}
