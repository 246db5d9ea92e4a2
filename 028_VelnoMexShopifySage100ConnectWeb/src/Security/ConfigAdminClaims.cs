namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Claim names specific to the configuration administration area.
/// </summary>
public static class ConfigAdminClaims
{
    /// <summary>Identifies how the current user was authenticated.</summary>
    public const string LoginType = "sage100connect:login-type";
}
