/*
 * Stores, removes and refreshes the signed-in user's token, and returns its access token as a
 * Result.
 */
using CSharpFunctionalExtensions;
using vLauncher.Models;
using vLauncher.Models.Database;

namespace vLauncher.Services.Interfaces;

public interface ITokenManager
{
    Result<string, Error<BackendErrorKind>> GetAccessToken();

    Task Store(OpenIdToken token);

    Task Remove();

    Task<Result<OpenIdToken, Error<OpenIdErrorKind>>> RefreshTokens();
}
