/*
 * Checks and switches change tracking at two levels, the whole database and single tables, plus a
 * per-table column tracking check; every call is asynchronous.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;

public interface IChangeTrackingActivationManager
{
    Task<bool> IsDatabaseChangeTrackingEnabledAsync();

    Task EnableDatabaseChangeTrackingAsync();

    Task<bool> IsTableChangeTrackingEnabledAsync(string tableName);

    Task EnableTableChangeTrackingAsync(string tableName);

    Task DisableTableChangeTrackingAsync(string tableName);

    Task<bool> IsColumnChangeTrackingEnabledAsync(string tableName);
}
