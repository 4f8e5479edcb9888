using System.Net.Http;
using System.Net.NetworkInformation;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// Tests once when built, so LastResult is always set; every later test replaces it.
/// </summary>
internal class ConnectionTester : IConnectionTester
{
    private readonly ILBApi _lbApi;
    private readonly ISTSApi _stsApi;

    public ConnectionResult LastResult { get; private set; }

    public ConnectionTester(ILBApi lbApi, ISTSApi stsApi)
    {
        _lbApi = lbApi;
        _stsApi = stsApi;
        TestConnection();
    }

    public ConnectionResult TestConnection()
    {
        LastResult = new ConnectionResult(NetworkInterface.GetIsNetworkAvailable(), Answers(_lbApi.Ping), Answers(_stsApi.Ping));
        return LastResult;
    }

    // A ping that fails to send counts as unreachable, like one that answers an error.
    private static bool Answers(Func<HttpResponseMessage> ping)
    {
        try
        {
            using var response = ping();
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
