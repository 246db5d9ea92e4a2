/*
 * Maps SC_ChangeTracking rows to ChangeTracking objects and writes single fields back by model
 * name, using static ChangeTrackingCommandBuilder commands run through StaticSqlHelper. Every read
 * builds its objects through CreateChangeTracking. The updates for processing state, target
 * version and last version also copy the new value onto the passed object once the command
 * completes, so callers keep working with the same instance. The last-detected-change update
 * writes only to the database and leaves the object as it was.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Data;

/// <summary>
/// Reads and writes the per-model rows of SC_ChangeTracking.
/// </summary>
internal class ChangeTrackingManager : IChangeTrackingManager
{
    private readonly IDatabaseContext _databaseContext;

    public ChangeTrackingManager(IDatabaseContext databaseContext)
    {
        _databaseContext = databaseContext;
    }

    public async Task<List<ChangeTracking>> GetChangeTrackingsAsync()
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingCommandBuilder.GetChangeTrackingsCommand(), false);
        return table.Rows.Cast<DataRow>().Select(CreateChangeTracking).ToList();
    }

    public async Task<ChangeTracking?> GetChangeTrackingAsync(string lookupModelName)
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingCommandBuilder.GetChangeTrackingCommand(lookupModelName), false);
        // Only the first row is used; the result is null when the model has no row.
        return table.Rows.Count > 0 ? CreateChangeTracking(table.Rows[0]) : null;
    }

    public async Task<bool> ChangeTrackingExistsAsync(string modelName)
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingCommandBuilder.ChangeTrackingExists(modelName), false);
        // Existence means that any row came back.
        return table.Rows.Count > 0;
    }

    public async Task InsertChangeTrackingAsync(string modelName)
    {
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.InsertChangeTracking(modelName), false);
    }

    public async Task UpdateChangeTrackingProcessingStateAsync(ChangeTracking changeTracking, ConnectivityProcessingState changeTrackingProcessingState, string? description = null)
    {
        // description may be null. The null-forgiving operator only silences the compiler and
        // passes null on to the builder.
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.GetUpdateChangeTrackingProcessingStateCommand(changeTracking.ModelName, changeTrackingProcessingState, description!), false);
        // Set only after the command has been awaited without throwing, so a failed write leaves
        // the object's state unchanged.
        changeTracking.ProcessingState = changeTrackingProcessingState;
    }

    public async Task UpdateTargetChangeTrackingVersionAsync(ChangeTracking changeTracking, long targetChangeTrackingVersion)
    {
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.GetUpdateTargetChangeTrackingCommand(changeTracking.ModelName, targetChangeTrackingVersion), false);
        changeTracking.TargetChangeTrackingVersion = targetChangeTrackingVersion;
    }

    public async Task UpdateLastChangeTrackingVersionAsync(ChangeTracking changeTracking, long lastChangeTrackingVersion)
    {
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.GetUpdateLastChangeTrackingCommand(changeTracking.ModelName, lastChangeTrackingVersion), false);
        changeTracking.LastChangeTrackingVersion = lastChangeTrackingVersion;
    }

    public async Task UpdateLastDetectedChangeAsync(ChangeTracking changeTracking, DateTime lastDetectedChange)
    {
        // LastChangeDetectedAt on the object is not updated, so a caller holding this instance
        // keeps seeing the old value until it reads the row again.
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingCommandBuilder.GetUpdateLastChangeDetectedCommand(changeTracking.ModelName, lastDetectedChange), false);
    }

    private static ChangeTracking CreateChangeTracking(DataRow row)
    {
        // Each column is read through ConversionHelper. ProcessingState is read as a 16-bit
        // integer and cast to the enum, and LastChangeDetectedAt may be null.
        // CurrentTargetChangeTrackingVersion is optional: when the result set has no such column,
        // it becomes 0, so queries that leave it out still map.
        return new ChangeTracking
        {
            ModelName = ConversionHelper.ToString(row["ModelName"]),
            LastChangeTrackingVersion = ConversionHelper.ToInt64(row["LastChangeTrackingVersion"]),
            TargetChangeTrackingVersion = ConversionHelper.ToInt64(row["TargetChangeTrackingVersion"]),
            ProcessingState = (ConnectivityProcessingState)ConversionHelper.ToInt16(row["ProcessingState"]),
            ProcessingDescription = ConversionHelper.ToString(row["ProcessingDescription"]),
            LastChangeDetectedAt = ConversionHelper.ToNullableDateTime(row["LastChangeDetectedAt"]),
            CurrentTargetChangeTrackingVersion = row.Table.Columns.Contains("CurrentTargetChangeTrackingVersion")
                ? ConversionHelper.ToInt64(row["CurrentTargetChangeTrackingVersion"])
                : 0
        };
    }
}
