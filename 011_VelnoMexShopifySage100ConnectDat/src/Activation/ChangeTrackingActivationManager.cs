/*
 * Checks and switches on SQL Server change tracking for the current database and for single
 * tables, and checks whether a table also records which columns changed. Each method takes a
 * command from ChangeTrackingCommandBuilder and runs it through StaticSqlHelper on the injected
 * database context. The checks read true when their query returns at least one row. SQL Server
 * needs tracking on at database level before any table can be enabled, so the database calls come
 * first.
 */
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Activation;

internal class ChangeTrackingActivationManager : IChangeTrackingActivationManager
{
    private readonly IDatabaseContext _databaseContext;
    private readonly ILogger<ChangeTrackingActivationManager> _logger;

    public ChangeTrackingActivationManager(IDatabaseContext databaseContext, ILogger<ChangeTrackingActivationManager> logger)
    {
        _logger = logger;
        _databaseContext = databaseContext;
    }

    /// <summary>
    /// Returns true when ChangeTracking is enabled on database level
    /// </summary>
    public async Task<bool> IsDatabaseChangeTrackingEnabledAsync()
    {
        // The query selects the current database's row from sys.change_tracking_databases, so any
        // row means tracking is on and an empty result means it is off.
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingCommandBuilder.IsDatabaseChangeTrackingEnabled(), false);

        return table.Rows.Count > 0;
    }

    /// <summary>
    /// Enables change tracking on database level
    /// </summary>
    public async Task EnableDatabaseChangeTrackingAsync()
    {
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.EnableDatabaseChangeTracking(), false);
    }

    /// <summary>
    /// Returns true when ChangeTracking is enabled on table level
    /// </summary>
    public async Task<bool> IsTableChangeTrackingEnabledAsync(string tableName)
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingCommandBuilder.IsTableChangeTrackingEnabled(tableName), false);

        return table.Rows.Count > 0;
    }

    /// <summary>
    /// Enables change tracking on table level
    /// </summary>
    public async Task EnableTableChangeTrackingAsync(string tableName)
    {
        // Only a fully bracketed name is stripped: "[dbo].[Orders]" loses "[dbo]." and then its
        // brackets, leaving "Orders", which the SQL script quotes again with QUOTENAME. An
        // unbracketed "dbo.Orders" passes through as is.
        if (tableName.StartsWith("[") && tableName.EndsWith("]"))
        {
            // Ensure we only have dbo schema
            // Remove: [dbo].
            // Remove: []
            tableName = tableName.Replace("[dbo].", "").Replace("[", "").Replace("]", "");
        }

        // The script enables tracking with TRACK_COLUMNS_UPDATED on, which is the flag
        // IsColumnChangeTrackingEnabledAsync later reads.
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.EnableTableChangeTracking(tableName), false);

        _logger.LogInformation($"Activated ChangeTracking for table '{tableName}'!");
    }

    /// <summary>
    /// Disables change tracking on table level
    /// </summary>
    public async Task DisableTableChangeTrackingAsync(string tableName)
    {
        // The name is stripped the same way as when enabling, so both calls hand QUOTENAME the
        // same name.
        if (tableName.StartsWith("[") && tableName.EndsWith("]"))
        {
            // Ensure we only have dbo schema
            // Remove: [dbo].
            // Remove: []
            tableName = tableName.Replace("[dbo].", "").Replace("[", "").Replace("]", "");
        }
        
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.DisableTableChangeTracking(tableName), false);
    }

    public async Task<bool> IsColumnChangeTrackingEnabledAsync(string tableName)
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingCommandBuilder.IsColumnChangeTrackingEnabled(tableName), false);

        // True when at least one returned row has is_track_columns_updated_on set; a table with no
        // tracking returns no rows and so gives false.
        return table.Rows.Count > 0 && table.AsEnumerable().Count(row => row.Field<bool>("is_track_columns_updated_on")) > 0;
    }
}
