/*
 * Maps IdentityModel's ResponseErrorType one to one onto the launcher's OpenIdErrorKind; a value
 * with no named case becomes Unknown.
 */
using IdentityModel.Client;
using vLauncher.Models;

namespace vLauncher.Extensions;

public static class ResponseErrorTypeExtensions
{
    public static OpenIdErrorKind ToOpenIdErrorKind(this ResponseErrorType errorType) => errorType switch
    {
        ResponseErrorType.None => OpenIdErrorKind.None,
        ResponseErrorType.Protocol => OpenIdErrorKind.Protocol,
        ResponseErrorType.Http => OpenIdErrorKind.Http,
        ResponseErrorType.Exception => OpenIdErrorKind.Exception,
        ResponseErrorType.PolicyViolation => OpenIdErrorKind.PolicyViolation,
        _ => OpenIdErrorKind.Unknown,
    };
}
