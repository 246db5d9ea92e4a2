/*
 * Options class bound from configuration using lower-camel keys such as "server" or "maxPoolSize".
 * Server, database, user and password are required members. Pool size defaults to 1000 and
 * encryption to true, matching the DatabaseConnection constructor defaults, while
 * TrustServerCertificate defaults to false.
 */
using Microsoft.Extensions.Configuration;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;

public class DatabaseConnectionConfiguration
{
    [ConfigurationKeyName("server")]
    public required string Server { get; set; }

    [ConfigurationKeyName("database")]
    public required string Database { get; set; }
    
    [ConfigurationKeyName("user")]
    public required string User { get; set; }
    
    [ConfigurationKeyName("password")]
    public required string Password { get; set; }
    
    [ConfigurationKeyName("trustServerCertificate")]
    public bool TrustServerCertificate { get; set; }
    
    /// <summary>
    /// Declared as short, so values above 32767 cannot be bound.
    /// </summary>
    [ConfigurationKeyName("maxPoolSize")]
    public short MaxPoolSize { get; set; } = 1000;
    
    [ConfigurationKeyName("encrypt")]
    public bool Encrypt { get; set; } = true;
}
