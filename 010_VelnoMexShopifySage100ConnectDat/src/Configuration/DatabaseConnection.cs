/*
 * Builds a SQL Server connection string once, in the constructor, from the server, credentials,
 * database, pool size and encryption options. It exposes that string read-only through
 * IDatabaseConnection. The defaults are a pool of 1000, encryption on and the server certificate
 * not trusted.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;

public class DatabaseConnection : IDatabaseConnection
{
    public DatabaseConnection(
        string server,
        string user,
        string password,
        string database,
        short maxPoolSize = 1000,
        bool encrypt = true,
        bool trustServerCertificate = false,
        string? applicationName = null)
    {
        var connectionString = new SqlConnectionStringBuilder
        {
            DataSource = server,
            UserID = user,
            Password = password,
            InitialCatalog = database,
            MaxPoolSize = maxPoolSize,
            Encrypt = encrypt,
            TrustServerCertificate = trustServerCertificate
        };

        // A null or empty name leaves the builder's ApplicationName at its library default.
        if (!string.IsNullOrEmpty(applicationName))
        {
            connectionString.ApplicationName = applicationName;
        }

        // The builder is not kept; the serialized string, credentials included, is the only state
        // this object holds.
        ConnectionString = connectionString.ConnectionString;
    }

    public string ConnectionString { get; }
}
