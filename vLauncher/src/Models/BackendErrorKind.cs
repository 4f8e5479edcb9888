/*
 * Failure kinds carried by the Error results of backend calls and the token manager.
 */
namespace vLauncher.Models
{
    public enum BackendErrorKind
    {
        Unknown,
        ApiError,
        Unauthorized,
        Unreachable,
        TokenExpired,
    }
}
