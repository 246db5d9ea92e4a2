namespace VelnoMex.Shopify.Sage100Connect.Web.Security;

/// <summary>
/// Cookie authentication constants for the configuration administration area.
/// </summary>
public static class ConfigAdminCookieDefaults
{
    /// <summary>
    /// Authentication scheme name.
    /// </summary>
    public const string CookieScheme = "ConfigAdminCookie";

    /// <summary>
    /// Cookie name.
    /// </summary>
    public const string CookieName = ".Sage100Connect.Admin";

    /// <summary>
    /// Sign-in page for local accounts.
    /// </summary>
    public const string LoginPath = "/login";

    /// <summary>
    /// Endpoint that completes Windows authentication.
    /// </summary>
    public const string WindowsLoginPath = "/login/windows";

    /// <summary>
    /// Page shown when authenticated but not authorized.
    /// </summary>
    public const string AccessDeniedPath = "/login/denied";
}
