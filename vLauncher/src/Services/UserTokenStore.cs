/*
 * Holds one OpenIdToken in memory. LoadFromFile reads it from JSON if the file exists. Init maps a
 * token response onto it with AutoMapper and writes the file. Reset clears memory only.
 */
using AutoMapper;
using IdentityModel.Client;
using System.IO;
using System.Text.Json;
using vLauncher.Models.Database;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// The older token cache, kept in token.json.
/// </summary>
internal class UserTokenStore : IUserTokenStore
{
    private readonly IMapper _mapper;
    private OpenIdToken? token;

    public UserTokenStore(IMapper mapper)
    {
        _mapper = mapper;
    }

    public string? AccessToken => token?.AccessToken;

    /// <summary>
    /// Having no token counts as invalid.
    /// </summary>
    public bool IsValid => token?.IsValid ?? false;

    public void LoadFromFile(string path)
    {
        // A missing file leaves any token already held untouched.
        if (File.Exists(path))
            token = JsonSerializer.Deserialize<OpenIdToken>(File.ReadAllText(path));
    }

    public void Init(TokenResponse tokenResponse, string path)
    {
        token = _mapper.Map<OpenIdToken>(tokenResponse);
        File.WriteAllText(path, JsonSerializer.Serialize(token));
    }

    public void Reset()
    {
        token = null;
    }
}
