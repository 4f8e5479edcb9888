using System.Net.Http;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

internal class STSApi : ApiBase, ISTSApi
{
    private string baseUrl = "https://launcher.example/sts/api/";
    public STSApi(IHttpClientProvider httpClientProvider) : base(httpClientProvider)
    {
    }

    /// <summary>
    /// Sends a synchronous GET to the Ping endpoint and returns the raw response.
    /// </summary>
    public HttpResponseMessage Ping()
    {
        string url = baseUrl + "Ping";
        return Get(url);
    }
}
