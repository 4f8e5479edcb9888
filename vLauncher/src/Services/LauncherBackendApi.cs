/*
 * Issues authenticated GET requests to the launcher backend and returns each outcome as a Result
 * holding either the deserialized DTO or an Error tagged with a BackendErrorKind. The public
 * methods only choose a relative path. Get obtains an access token from the token manager and
 * calls Send; on an Unauthorized result it refreshes the tokens once and repeats the request. Send
 * builds a fresh named HttpClient for every call and maps HTTP status codes and exceptions to
 * error kinds.
 */
using AutoMapper;
using CSharpFunctionalExtensions;
using IdentityModel.Client;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using vLauncher.Models;
using vLauncher.Options;
using vLauncher.Services.Interfaces;
using vLauncher.Services.Repositories.Interfaces;
using vCloudPublics.DTOs;

namespace vLauncher.Services;

internal class LauncherBackendApi : ILauncherBackendApi
{
    private readonly LauncherBackendApiOptions _options;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ITokenManager _tokenManager;
    private readonly IUserProfileManager _userProfileManager;

    public LauncherBackendApi(IHttpClientFactory httpClientFactory,
        IOptions<LauncherBackendApiOptions> options,
        ITokenManager tokenManager,
        IUserProfileManager userProfileManager)
    {
        // Construction fails when the bound options object is null, so Send can rely on _options
        // being set.
        _options = options.Value ?? throw new ArgumentNullException(nameof(options.Value));
        _httpClientFactory = httpClientFactory;
        _tokenManager = tokenManager;
        _userProfileManager = userProfileManager;
    }

    public Task<Result<List<ApplicationDTO>, Error<BackendErrorKind>>> GetAllApplicationsForGroup(string groupId)
        => Get<List<ApplicationDTO>>("api/v1/applications/GetAllApplicaitonsForGroup?groupId=" + groupId);

    public Task<Result<List<GroupConfigDTO>, Error<BackendErrorKind>>> GetAllGroupsForUser()
        => Get<List<GroupConfigDTO>>("api/v1/groups");

    public Task<Result<ApplicationDTO, Error<BackendErrorKind>>> GetApplication(string applicationId)
        => Get<ApplicationDTO>("api/v1/applications?applicationId=" + applicationId);

    public Task<Result<StringResponse, Error<BackendErrorKind>>> GetScreenshotShareForApplication(string applicationId)
        => Get<StringResponse>("api/v1/applications/GetScreenshotShare?applicationId=" + applicationId);

    public Task<Result<ReadUserProfileDTO, Error<BackendErrorKind>>> GetUserProfile()
        => Get<ReadUserProfileDTO>("api/v1/userprofile");

    private async Task<Result<T, Error<BackendErrorKind>>> Get<T>(string path)
    {
        // A token that cannot be obtained is reported as TokenExpired, and the backend is never
        // contacted.
        var accessTokenResult = _tokenManager.GetAccessToken();

        if(accessTokenResult.IsFailure)
        {
            return new Error<BackendErrorKind>(BackendErrorKind.TokenExpired, accessTokenResult.Error.Exception);
        }

        var accessToken = accessTokenResult.Value;
        var result = await Send<T>(path, accessToken);

        // This is true only when Send failed with Unauthorized; success and every other error kind
        // are returned directly. The retry happens once: if the second Send is also rejected, its
        // Unauthorized error is returned unchanged.
        if(result.Match(result => false, error => error.ErrorKind == BackendErrorKind.Unauthorized))
        {
            var refreshResult = await _tokenManager.RefreshTokens();

            if(refreshResult.IsFailure)
            {
                return new Error<BackendErrorKind>(BackendErrorKind.TokenExpired);
            }

            accessToken = _tokenManager.GetAccessToken().Value;
            return await Send<T>(path, accessToken);
        }

        return result;
    }

    private async Task<Result<T, Error<BackendErrorKind>>> Send<T>(string path, string accessToken)
    {
        using var client = _httpClientFactory.CreateClient(nameof(LauncherBackendApi));
        // The paths passed in are relative, so they resolve against this base address.
        client.BaseAddress = new Uri(_options.BaseUrl);
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

        try
        {
            var response = await client.GetAsync(path);

            // For 400 and 404 the body is read as ApiErrorDTO and its messages are joined with
            // newlines into one exception; two errors "A" and "B" become "A" and "B" on two lines.
            // Because this runs inside the try, an unreadable error body ends as Unknown instead.
            Func<Task<Error<BackendErrorKind>>> HandleErrorContent = async () =>
            {
                var errorDTO = await response.Content.ReadFromJsonAsync<ApiErrorDTO>();
                var errors = string.Join('\n', errorDTO.Errors.Select(error => error.Message));
                return new Error<BackendErrorKind>(BackendErrorKind.ApiError, new Exception(errors));
            };

            // A 200 body is deserialized to T and converted to a success result. A 401 yields
            // Unauthorized, which Get uses to trigger a token refresh. A 503 yields Unreachable,
            // and every other status yields Unknown.
            return response.StatusCode switch
            {
                System.Net.HttpStatusCode.OK => (Result<T, Error<BackendErrorKind>>)await response.Content.ReadFromJsonAsync<T>(),
                System.Net.HttpStatusCode.BadRequest or System.Net.HttpStatusCode.NotFound => await HandleErrorContent(),
                System.Net.HttpStatusCode.Unauthorized => new Error<BackendErrorKind>(BackendErrorKind.Unauthorized),
                System.Net.HttpStatusCode.ServiceUnavailable => new Error<BackendErrorKind>(BackendErrorKind.Unreachable),
                _ => new Error<BackendErrorKind>(BackendErrorKind.Unknown),
            };
        }
        catch(Exception exc)
        {
            // Network failures, timeouts and deserialization exceptions all end here as Unknown,
            // carrying the exception.
            return new Error<BackendErrorKind>(BackendErrorKind.Unknown, exc);
        }
    }

}
