/*
 * Contract exposing the connection settings and a read-only map of per-table semaphores, which
 * RegisterLock fills with a supplied or default lock.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;

public interface IDatabaseContext
{
    IDatabaseConnection DatabaseConnection { get; }
    IReadOnlyDictionary<string, SemaphoreSlim> TableLocks { get; }

    void RegisterLock(string tableName,
        SemaphoreSlim? lockObject = null);
}
