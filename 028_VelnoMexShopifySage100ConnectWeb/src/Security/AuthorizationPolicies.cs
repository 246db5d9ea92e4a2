namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Authorization policy names for the configuration administration area.
/// </summary>
public static class AuthorizationPolicies
{
    /// <summary>
    /// Authorizes access to the configuration administration area.
    /// </summary>
    public const string ConfigAdmin = "ConfigAdmin";

    /// <summary>
    /// Authorizes management of markets and catalogs.
    /// </summary>
    public const string MarketManagement = "MarketManagement";
}
