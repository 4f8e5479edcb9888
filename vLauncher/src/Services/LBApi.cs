/*
 * Builds launcher endpoint URLs from a base address and sends them through the inherited Get
 * helper. GetUserConfig and GetScreenshotShareForApplication attach the access token held by the
 * user token store and turn any failure into a logged null. Ping sends no token and hands the raw
 * response back to the caller.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using System.Net.Http;
using System.Net.Http.Json;
using vCloudPublics.DTOs;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

internal class LBApi : ApiBase, ILBApi
{
    private readonly IUserTokenStore _userTokenStore;

    // Url for client request

    private string baseUrl = "https://backend.example/launcher/api/";

    public LBApi(IHttpClientProvider httpClientProvider, IUserTokenStore userTokenStore, IConfiguration configuration) : base(httpClientProvider)
    {
        _userTokenStore = userTokenStore;
        // The same setting that points sign-in and backend elsewhere moves these endpoints along.
        if (configuration["TELNORIA_BASE_URL"] is { } url) baseUrl = url.TrimEnd('/') + "/launcher/api/";
    }

    public async Task<UserConfigDTO?> GetUserConfig()
    {
        var requestUrl = baseUrl + "GetUserConfig";
        HttpResponseMessage? response = Get(requestUrl, _userTokenStore.AccessToken);

        try
        {
            // A non-success status throws here and is caught below, so callers get null for HTTP
            // errors and for unreadable JSON alike. A null response also throws at this call and
            // ends the same way.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<UserConfigDTO>();
        }
        catch(Exception exc)
        {
            Serilog.Log.Logger.Error(exc, "Error on rest request: " + exc.Message);
            return null;
        }
    }

    public async Task<string?> GetScreenshotShareForApplication(string appId)
    {

        var requestUrl = baseUrl + "ScreenshotShare?appId=" + appId;
        HttpResponseMessage? response = Get(requestUrl, _userTokenStore.AccessToken);

        try
        {
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }
        catch(Exception exc)
        {
            Serilog.Log.Logger.Error(exc, "Error on trying to get screenshot share request: " + exc.Message);
            return null;
        }
    }

    /// <summary>
    /// Ping has no try block, so any exception from Get reaches the caller.
    /// </summary>
    public HttpResponseMessage Ping()
    {
        var url = baseUrl + "Ping";
        return Get(url);
    }
}
