using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>Configuration section "configAdminUi".</summary>
public sealed class ConfigAdminUiOptions
{
    public const string SectionName = "configAdminUi";

    /// <summary>Gate for the administration UI.</summary>
    [ConfigurationKeyName("enabled")]
    public bool Enabled { get; set; } = true;

    [ConfigurationKeyName("urls")]
    public string Urls { get; set; } = "http://localhost:5080";

    /// <summary>HTTP.sys in place of Kestrel.</summary>
    [ConfigurationKeyName("useHttpSys")]
    public bool UseHttpSys { get; set; } = false;

    /// <summary>
    /// Windows sign-in. When off, the login page offers local accounts only.
    /// </summary>
    [ConfigurationKeyName("enableWindowsAuth")]
    public bool EnableWindowsAuth { get; set; } = true;

    /// <summary>
    /// Mandant the administration UI works in. Used for a setting's source query, so the
    /// selection lists match the values the connector reads.
    /// </summary>
    [ConfigurationKeyName("defaultMandant")]
    public short DefaultMandant { get; set; } = 1;

    /// <summary>
    /// Level the request-log middleware writes at.
    /// </summary>
    [ConfigurationKeyName("requestLogLevel")]
    public LogLevel RequestLogLevel { get; set; } = LogLevel.Warning;
}
