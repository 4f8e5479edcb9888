/*
 * Each call creates a fresh HttpClient from the factory under this class's name. ApiBase sends its
 * synchronous requests through it.
 */
using System.Net.Http;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

internal class HttpClientProvider : IHttpClientProvider
{
    private readonly IHttpClientFactory _httpClientFactory;

    public HttpClientProvider(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public HttpClient GetHttpClient() => _httpClientFactory.CreateClient(nameof(HttpClientProvider));
}
