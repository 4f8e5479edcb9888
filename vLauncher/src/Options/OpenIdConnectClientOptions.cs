/*
 * Options object carrying the discovery URL for the OpenID Connect client.
 */
namespace vLauncher.Options;

public class OpenIdConnectClientOptions
{
    public string DiscoveryUrl { get; set; }
}
