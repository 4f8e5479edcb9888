/*
 * Source of HttpClient instances for the synchronous API clients.
 */
using System.Net.Http;

namespace vLauncher.Services.Interfaces;

public interface IHttpClientProvider
{
    HttpClient GetHttpClient();
}
