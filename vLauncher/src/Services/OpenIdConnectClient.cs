/*
 * Runs an OAuth authorization-code login with PKCE against a provider described by a discovery
 * document, and refreshes tokens. Authenticate creates a new verifier and state, stores them in
 * fields, and returns the authorize URL together with RetrieveTokens as the callback to run next.
 * RetrieveTokens waits on the local redirect address for a request whose state matches, then
 * exchanges the code and verifier at the token endpoint. The discovery document is cached in a
 * field shared by all three flows, and RetrieveTokens and RefreshToken turn any exception into an
 * Unknown error result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using CSharpFunctionalExtensions;
using IdentityModel.Client;
using Microsoft.Extensions.Options;
using vLauncher.Extensions;
using vLauncher.Models;
using vLauncher.Models.Database;
using vLauncher.Options;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

internal class OpenIdConnectClient : IOpenIdConnectClient
{
    private const string REDIRECT_URI = "http://localhost:44338/signin-oidc";
    private const string CLIENT_SECRET = "<client-secret>";
    private const string CLIENT_ID = "<client-id>";
    private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
    private readonly IMapper _mapper;
    private readonly OpenIdConnectClientOptions _options;
    /// <summary>
    /// Fetched once and cached for the lifetime of the instance; an error response is fetched
    /// again on the next use.
    /// </summary>
    private DiscoveryDocumentResponse discoveryDocument;
    /// <summary>
    /// Set by each Authenticate call and read when RetrieveTokens starts, so calling Authenticate
    /// again before the callback runs replaces the values the earlier URL was built with.
    /// </summary>
    private string? codeVerifier;
    private string? authorizationState;

    public OpenIdConnectClient(System.Net.Http.IHttpClientFactory httpClientFactory,
        IOptions<OpenIdConnectClientOptions> options,
        IMapper mapper)
    {
        _options = options.Value ?? throw new ArgumentNullException(nameof(options));
        _httpClientFactory = httpClientFactory;
        _mapper = mapper;
    }

    
    public async Task<Result<AuthenticationInfo, Error<OpenIdErrorKind>>> Authenticate()
    {
        DiscoveryDocumentResponse d = await DiscoveryDocument();

        if (d.IsError) return new Error<OpenIdErrorKind>(d.ErrorType.ToOpenIdErrorKind(), new Exception(d.Error));

        // Each token is 32 random bytes as unpadded base64url, which is 43 characters.
        codeVerifier = CreateRandomToken();
        authorizationState = CreateRandomToken();
        // S256 challenge: SHA-256 of the verifier's ASCII bytes, base64url-encoded without
        // padding; the token endpoint later checks the raw verifier against it.
        string codeChallenge = Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));

        return new AuthenticationInfo(new RequestUrl(d.AuthorizeEndpoint)
            .CreateAuthorizeUrl(
                CLIENT_ID,
                "code",
                "openid offline_access launcher_api",
                REDIRECT_URI,
                state: authorizationState,
                codeChallenge: codeChallenge,
                codeChallengeMethod: "S256"
            ), RetrieveTokens);
    }

    /// <summary>
    /// Maps the new response onto the passed object in place and returns that same instance; on any
    /// error the object is not mapped.
    /// </summary>
    public async Task<Result<OpenIdToken, Error<OpenIdErrorKind>>> RefreshToken(OpenIdToken openIdToken)
    {
        using var client = _httpClientFactory.CreateClient();
        try
        {
            DiscoveryDocumentResponse d = await DiscoveryDocument();
            
            if (d.IsError) return new Error<OpenIdErrorKind>(d.ErrorType.ToOpenIdErrorKind(), new Exception(d.Error));

            TokenResponse tokenResponse = await client.RequestRefreshTokenAsync(new RefreshTokenRequest
            {
                Address = d.TokenEndpoint,
                ClientId = CLIENT_ID,
                ClientSecret = CLIENT_SECRET,
                RefreshToken = openIdToken.RefreshToken
            });

            if (tokenResponse.IsError)
                return new Error<OpenIdErrorKind>(tokenResponse.ErrorType.ToOpenIdErrorKind(),
                    new Exception(tokenResponse.Error));
            _mapper.Map(tokenResponse, openIdToken);
            return openIdToken;
        }
        catch (Exception ex)
        {
            return new Error<OpenIdErrorKind>(OpenIdErrorKind.Unknown, ex);
        }
    }

    private async Task<Result<OpenIdToken, Error<OpenIdErrorKind>>> RetrieveTokens()
    {
        using var client = _httpClientFactory.CreateClient("OpenIdConnectClient");
        // Copied before the first await, so the verifier sent matches the one this callback
        // started with even if the field changes meanwhile.
        string? verifier = codeVerifier;
        string loginResponse;
        try
        {
            // Inside the try, so a listener that cannot start ends as an error result.
            loginResponse = await ListenForAuthorizationCode();
            DiscoveryDocumentResponse d = await DiscoveryDocument();
            if (d.IsError) return new Error<OpenIdErrorKind>(d.ErrorType.ToOpenIdErrorKind(), new Exception(d.Error));
            TokenResponse tokenResponse = await client.RequestAuthorizationCodeTokenAsync(new AuthorizationCodeTokenRequest
            {
                Address = d.TokenEndpoint,
                ClientId = CLIENT_ID,
                ClientSecret = CLIENT_SECRET,
                RedirectUri = REDIRECT_URI,
                Code = loginResponse,
                CodeVerifier = verifier
            });
            if (tokenResponse.IsError)
                return new Error<OpenIdErrorKind>(tokenResponse.ErrorType.ToOpenIdErrorKind(),
                    new Exception(tokenResponse.Error));
            return _mapper.Map<OpenIdToken>(tokenResponse);
        }
        catch (Exception e)
        {
            return new Error<OpenIdErrorKind>(OpenIdErrorKind.Unknown, e);
        }
    }

    /// <summary>
    /// Blocks a thread-pool thread on GetContext and answers every callback request; requests with
    /// a missing or wrong state get 400 and the loop keeps waiting, and the first matching one gets
    /// 202 and its code is returned.
    /// </summary>
    private Task<string> ListenForAuthorizationCode()
    {
        string? expectedState = authorizationState;
        return Task.Run(() =>
        {
            using (var httplistener = new HttpListener())
            {
                // HttpListener prefixes must end with a slash.
                httplistener.Prefixes.Add(REDIRECT_URI + "/");

                httplistener.Start();

                while (true)
                {
                    HttpListenerContext context = httplistener.GetContext();

                    string response = context.Request.QueryString["code"]!;
                    string? returnedState = context.Request.QueryString["state"];
                    // Compares UTF-8 bytes in constant time; different lengths give false.
                    bool stateMatches = expectedState is not null &&
                                        returnedState is not null &&
                                        CryptographicOperations.FixedTimeEquals(
                                            Encoding.UTF8.GetBytes(returnedState),
                                            Encoding.UTF8.GetBytes(expectedState));

                    context.Response.StatusCode = stateMatches ? 202 : 400;
                    // An empty body; closing the response sends it before the listener is
                    // disposed.
                    context.Response.ContentLength64 = 0;
                    context.Response.OutputStream.Write(Array.Empty<byte>());
                    context.Response.Close();

                    if (stateMatches) return response;
                }
            }
        });
    }

    private static string CreateRandomToken()
    {
        return Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
    }

    private static string Base64UrlEncode(byte[] data)
    {
        // Turns standard base64 into the URL-safe form, e.g. bytes FB FF give "+/8=" and then
        // "-_8".
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private async Task<DiscoveryDocumentResponse> DiscoveryDocument()
    {
        // An error response is not kept, so a failed fetch is retried on the next call instead of
        // failing every later flow.
        if (discoveryDocument is null || discoveryDocument.IsError)
        {
            using var client = _httpClientFactory.CreateClient("OpenIdConnectClient");
            discoveryDocument = await client.GetDiscoveryDocumentAsync(_options.DiscoveryUrl);
        }

        return discoveryDocument;
    }
}
