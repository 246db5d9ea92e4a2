/*
 * Wraps each read and write of change tracking definitions in one command from
 * ChangeTrackingDefinitionCommandBuilder, run through StaticSqlHelper on the injected database
 * context. Reads come back as a DataTable. The existence check only asks whether any row returned.
 * A single lookup turns the first row into a ChangeTrackingDefinition, and the list maps every
 * row. Updates take a whole definition but send only the fields their command needs, keyed by
 * ModelName. Nothing is cached between calls.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Activation;

/// <summary>
/// Reads and writes the per-model rows of SC_ChangeTrackingDefinition.
/// </summary>
internal class ChangeTrackingDefinitionManager : IChangeTrackingDefinitionManager
{
    /// <summary>
    /// Used by every method and the only state the class holds, so the derived activation manager
    /// reads through this same context.
    /// </summary>
    private readonly IDatabaseContext _databaseContext;

    public ChangeTrackingDefinitionManager(IDatabaseContext databaseContext)
    {
        _databaseContext = databaseContext;
    }

    public async Task<bool> ChangeTrackingDefinitionExistsAsync(string modelName)
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.ChangeTrackingDefinitionExists(modelName), false);
        // Only the row count is checked; the contents of the row are never looked at.
        return table.Rows.Count > 0;
    }

    public async Task InsertChangeTrackingDefinitionAsync(string modelName, string rootModelName)
    {
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.InsertChangeTrackingDefinition(modelName, rootModelName), false);
    }

    public async Task<ChangeTrackingDefinition?> GetChangeTrackingDefinitionAsync(string modelName)
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.GetChangeTrackingDefinitionCommand(modelName), false);
        // Only the first row is used; with no row the result is null rather than an exception.
        return table.Rows.Count > 0 ? new ChangeTrackingDefinition(table.Rows[0]) : null;
    }

    public async Task<IList<ChangeTrackingDefinition>> GetChangeTrackingDefinitionsAsync()
    {
        var table = await StaticSqlHelper.GetDataTableAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.GetChangeTrackingDefinitionsCommand(), false);
        return table.Rows.Cast<DataRow>().Select(row => new ChangeTrackingDefinition(row)).ToList();
    }

    public async Task UpdateChangeTrackingDefinitionSetupStateAsync(ChangeTrackingDefinition changeTrackingDefinition)
    {
        // Only ModelName, ChangeTrackingSetupState and ChangeTrackingSetupDescription reach the
        // command; other changed properties of the passed definition are not written.
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.GetUpdateChangeTrackingDefinitionSetupStateCommand(
            changeTrackingDefinition.ModelName, changeTrackingDefinition.ChangeTrackingSetupState, changeTrackingDefinition.ChangeTrackingSetupDescription), false);
    }

    public async Task UpdateChangeTrackingDefinitionRootModelAsync(ChangeTrackingDefinition changeTrackingDefinition)
    {
        // Writes RootModelName for the row named by ModelName and leaves the setup state to the
        // other update.
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.GetUpdateChangeTrackingDefinitionRootModelCommand(
            changeTrackingDefinition.ModelName, changeTrackingDefinition.RootModelName), false);
    }

    public async Task DeleteChangeTrackingDefinitionAsync(string modelName)
    {
        await StaticSqlHelper.ExecuteNonQueryAsync(_databaseContext, ChangeTrackingDefinitionCommandBuilder.GetDeleteChangeTrackingDefinitionCommand(modelName), false);
    }
}
