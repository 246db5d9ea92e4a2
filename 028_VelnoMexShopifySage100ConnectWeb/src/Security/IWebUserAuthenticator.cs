namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Validates local accounts against the configuration database.
/// </summary>
public interface IWebUserAuthenticator
{
    /// <summary>
    /// Verifies a user name and password.
    /// </summary>
    Task<WebUserAuthenticationResult> AuthenticateLocalAsync(string userName, string password, CancellationToken cancellationToken);

    /// <summary>
    /// Produces the hash stored in the configuration table.
    /// </summary>
    string HashPassword(string password);
}
