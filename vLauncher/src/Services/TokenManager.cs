/*
 * Reads, replaces, clears and refreshes the stored OpenIdToken through the database context. Store
 * and Remove first delete every stored token, so at most one row remains after either call.
 * GetAccessToken and RefreshTokens both read the first row. A refresh passes the tracked row to
 * the OpenID client and saves only on success, so whatever the client changed on that row is what
 * gets persisted.
 */
using CSharpFunctionalExtensions;
using Microsoft.EntityFrameworkCore;
using vLauncher.Models;
using vLauncher.Models.Database;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// Keeps the one OpenIdToken of the signed-in user in the database. An expired access token is
/// still handed out: the backend's 401 is what starts a refresh.
/// </summary>
internal class TokenManager : ITokenManager
{
    private readonly ApplicationDbContext _context;
    private readonly IOpenIdConnectClient _openIdConnectClient;

    public TokenManager(ApplicationDbContext context, IOpenIdConnectClient openIdConnectClient)
    {
        _context = context;
        _openIdConnectClient = openIdConnectClient;
    }

    public Result<string, Error<BackendErrorKind>> GetAccessToken()
    {
        var token = _context.Tokens.FirstOrDefault();
        if (token is null)
            return new Error<BackendErrorKind>(BackendErrorKind.TokenExpired, new Exception("No token stored."));

        return token.AccessToken;
    }

    public async Task Store(OpenIdToken token)
    {
        // The old rows are removed and the new one added in a single SaveChangesAsync, which EF
        // runs as one transaction.
        _context.Tokens.RemoveRange(await _context.Tokens.ToListAsync());
        await _context.Tokens.AddAsync(token);
        await _context.SaveChangesAsync();
    }

    public async Task Remove()
    {
        _context.Tokens.RemoveRange(await _context.Tokens.ToListAsync());
        await _context.SaveChangesAsync();
    }

    public async Task<Result<OpenIdToken, Error<OpenIdErrorKind>>> RefreshTokens()
    {
        var token = await _context.Tokens.FirstOrDefaultAsync();
        if (token is null)
            return new Error<OpenIdErrorKind>(OpenIdErrorKind.Unknown, new Exception("No token stored."));

        var result = await _openIdConnectClient.RefreshToken(token);
        if (result.IsSuccess)
            await _context.SaveChangesAsync();

        return result;
    }
}
