/*
 * Holds the shared database connection and a registry of per-table locks. The constructor turns
 * bound DatabaseConnectionConfiguration options into a DatabaseConnection. RegisterLock adds or
 * replaces a SemaphoreSlim by table name, and callers read these semaphores back through
 * TableLocks.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using Microsoft.Extensions.Options;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Context;

public partial class DatabaseContext : IDatabaseContext
{
    /// <summary>
    /// Keys compare case-insensitively, so "Orders" and "orders" share one semaphore; RegisterLock
    /// casts this read-only view back to Dictionary to write to it.
    /// </summary>
    public IReadOnlyDictionary<string, SemaphoreSlim> TableLocks { get; } =
        new Dictionary<string, SemaphoreSlim>(StringComparer.OrdinalIgnoreCase);

    public DatabaseContext(
        IOptions<DatabaseConnectionConfiguration> sqlConnection
    )
    {
        // No application name is passed, so the resulting connection string keeps the library
        // default for it.
        DatabaseConnection = new DatabaseConnection(
            sqlConnection.Value.Server,
            sqlConnection.Value.User,
            sqlConnection.Value.Password,
            sqlConnection.Value.Database,
            sqlConnection.Value.MaxPoolSize,
            sqlConnection.Value.Encrypt,
            sqlConnection.Value.TrustServerCertificate
        );
    }

    public IDatabaseConnection DatabaseConnection { get; }

    /// <summary>
    /// Without a supplied lock, a new one-slot semaphore is created, which admits a single holder
    /// at a time; registering the same name again replaces the earlier semaphore.
    /// </summary>
    public void RegisterLock(string tableName, SemaphoreSlim? lockObject = null)
    {
        ((Dictionary<string, SemaphoreSlim>)TableLocks)[tableName] = lockObject ?? new SemaphoreSlim(1, 1);
    }
}
