using CSharpFunctionalExtensions;
using vLauncher.Models.Database;

namespace vLauncher.Models
{
    /// <summary>
    /// The address to open in the browser, and the call that waits for its answer and returns the
    /// tokens.
    /// </summary>
    public record AuthenticationInfo(string AuthorizationRequestUrl, Func<Task<Result<OpenIdToken, Error<OpenIdErrorKind>>>> RetrieveTokens);
}
