namespace VelnoMex.Shopify.Sage100Connect.Web.Rows;

/// <summary>
/// Protects row tokens for transport over the wire.
/// </summary>
public interface IConfigRowTokenService
{
    /// <summary>
    /// Protects the specified row token.
    /// </summary>
    /// <param name="token">The row token to protect.</param>
    string Protect(ConfigRowToken token);

    /// <summary>
    /// Unprotects a row token and validates its content.
    /// </summary>
    /// <param name="protectedToken">The protected token.</param>
    /// <param name="expectedKey">The key of the expected table.</param>
    ConfigRowToken Unprotect(string protectedToken, string? expectedKey);
}
