/*
 * Builds STS endpoint URLs from a default or configured base and sends a GET to its Ping endpoint
 * through ApiBase.
 */
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

internal class STSApi : ApiBase, ISTSApi
{
    private string baseUrl = "https://launcher.example/sts/api/";
    public STSApi(IHttpClientProvider httpClientProvider, IConfiguration configuration) : base(httpClientProvider)
    {
        // Trimming the slash gives one separator whether the configured base ends with one or not.
        if (configuration["TELNORIA_BASE_URL"] is { } url) baseUrl = url.TrimEnd('/') + "/sts/api/";
    }

    public HttpResponseMessage Ping()
    {
        string url = baseUrl + "Ping";
        return Get(url);
    }
}
