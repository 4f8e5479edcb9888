using System.Net.Http;
using System.Net.Http.Headers;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// Base of the older API clients: synchronous GETs, with a bearer header when a token is given.
/// </summary>
internal abstract class ApiBase
{
    private readonly IHttpClientProvider _httpClientProvider;

    protected ApiBase(IHttpClientProvider httpClientProvider)
    {
        _httpClientProvider = httpClientProvider;
    }

    protected HttpResponseMessage Get(string url, string? accessToken = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (!string.IsNullOrEmpty(accessToken))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        return _httpClientProvider.GetHttpClient().Send(request);
    }
}
