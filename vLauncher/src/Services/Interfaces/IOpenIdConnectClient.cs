/*
 * Starts a browser sign-in, returning the URL and a token waiter, and refreshes an existing token.
 */
using CSharpFunctionalExtensions;
using vLauncher.Models;
using vLauncher.Models.Database;

namespace vLauncher.Services.Interfaces;

public interface IOpenIdConnectClient
{
    Task<Result<AuthenticationInfo, Error<OpenIdErrorKind>>> Authenticate();

    Task<Result<OpenIdToken, Error<OpenIdErrorKind>>> RefreshToken(OpenIdToken openIdToken);
}
