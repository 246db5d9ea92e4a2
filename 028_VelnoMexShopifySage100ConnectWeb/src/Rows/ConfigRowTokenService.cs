using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;

namespace VelnoMex.Shopify.Sage100Connect.Web.Rows;

/// <summary>
/// ASP.NET <see cref="IDataProtector"/>-backed implementation. Payloads expire after the
/// shared <see cref="TokenLifetime"/>; tampered or expired tokens return null.
/// </summary>
public sealed class ConfigRowTokenService : IConfigRowTokenService
{
    private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(30);

    private readonly ITimeLimitedDataProtector _protector;

    public ConfigRowTokenService(IDataProtectionProvider dataProtectionProvider)
    {
        _protector = dataProtectionProvider
            .CreateProtector("Sage100Connect.ConfigRowToken")
            .ToTimeLimitedDataProtector();
    }

    public string Protect(ConfigRowToken token)
    {
        var json = JsonSerializer.Serialize(token);
        return _protector.Protect(json, TokenLifetime);
    }

    public ConfigRowToken? Unprotect(string protectedToken, string expectedKey)
    {
        try
        {
            var json = _protector.Unprotect(protectedToken);
            var parsed = JsonSerializer.Deserialize<ConfigRowToken>(json);

            // Guard against a token replayed for a different registry entry.
            if (parsed is null || !string.Equals(parsed.Key, expectedKey, StringComparison.OrdinalIgnoreCase))
                return null;

            return parsed;
        }
        catch (Exception)
        {
            // Covers CryptographicException (tampered), ExpiredException (stale) and
            // malformed payloads — all of which the UI treats as "start over".
            return null;
        }
    }
}
