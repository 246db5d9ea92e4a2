using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>
/// Configuration section "configAdminAuthorization".
/// </summary>
public sealed class ConfigAdminAuthorizationOptions
{
    public const string SectionName = "configAdminAuthorization";

    /// <summary>
    /// Windows-Gruppennamen ("DOMAIN\\Gruppe") und SIDs ("S-1-5-…"), deren Mitglieder
    /// vollen Zugriff auf die Konfiguration erhalten. SIDs sind sprachunabhängig; lokale
    /// Gruppen lauten je nach Sprache "Administrators" oder "Administratoren".
    /// </summary>
    [ConfigurationKeyName("allowedGroups")]
    public string[] AllowedGroups { get; set; } = ["S-1-5-32-544"];

    /// <summary>Fehlversuche, nach denen ein lokales Konto gesperrt wird.</summary>
    [ConfigurationKeyName("lockoutThreshold")]
    public int LockoutThreshold { get; set; } = 5;

    [ConfigurationKeyName("lockoutMinutes")]
    public int LockoutMinutes { get; set; } = 15;

    /// <summary>Gültigkeit des Sitzungs-Cookies in Minuten.</summary>
    [ConfigurationKeyName("cookieMinutes")]
    public int CookieMinutes { get; set; } = 60;
}
