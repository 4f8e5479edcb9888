/*
 * Raw ping response from the STS endpoint.
 */
using System.Net.Http;

namespace vLauncher.Services.Interfaces;

public interface ISTSApi
{
    HttpResponseMessage Ping();
}
