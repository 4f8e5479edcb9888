/*
 * Access token and validity, loaded from file, set from a token response, or cleared.
 */
using IdentityModel.Client;

namespace vLauncher.Services.Interfaces;

public interface IUserTokenStore
{
    string? AccessToken { get; }

    bool IsValid { get; }

    void LoadFromFile(string path);

    void Init(TokenResponse tokenResponse, string path);

    void Reset();
}
