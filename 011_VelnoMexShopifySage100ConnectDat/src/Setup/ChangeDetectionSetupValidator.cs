/*
 * Checks whether change detection is ready for the configured synchronized models and reports
 * mapping problems. IsSetupValidAsync runs its checks in a fixed order: database tracking,
 * tracking on each source table, a definition per model, finished setup state on every definition,
 * and a tracking row per root model. It logs a warning and returns false at the first failure.
 * Only when all checks pass does it scan the source mappings for columns missing from their
 * tables, and that scan only logs and never changes the result.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Setup;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Setup;

internal class ChangeDetectionSetupValidator : IChangeDetectionSetupValidator
{
    private readonly IChangeTrackingManager _changeTrackingManager;
    /// <summary>
    /// Lazy, so the table definition manager is only resolved once the mapping scan reads a table
    /// definition.
    /// </summary>
    private readonly Lazy<ITableDefinitionManager> _tableDefinitionManager;
    private readonly ILogger<ChangeDetectionSetupValidator> _logger;
    private readonly IChangeTrackingActivationManager _changeTrackingActivationManager;
    private readonly IChangeTrackingDefinitionManager _changeTrackingDefinitionManager;

    private readonly IChangeTrackingDefinitionActivationManager
        _changeTrackingDefinitionActivationManager;

    public ChangeDetectionSetupValidator(IChangeTrackingManager changeTrackingManager,
        ILogger<ChangeDetectionSetupValidator> logger, Lazy<ITableDefinitionManager> tableDefinitionManager,
        IChangeTrackingDefinitionManager changeTrackingDefinitionManager,
        IChangeTrackingActivationManager changeTrackingActivationManager,
        IChangeTrackingDefinitionActivationManager changeTrackingDefinitionActivationManager)
    {
        _changeTrackingDefinitionActivationManager = changeTrackingDefinitionActivationManager;
        _changeTrackingDefinitionManager = changeTrackingDefinitionManager;
        _changeTrackingActivationManager = changeTrackingActivationManager;
        _tableDefinitionManager = tableDefinitionManager;
        _changeTrackingManager = changeTrackingManager;
        _logger = logger;
    }

    public async Task<bool> IsSetupValidAsync(IConfigurationData configurationData)
    {
        // Having no models counts as valid: the method logs a warning and returns true without
        // checking anything else, not even database tracking.
        if (!configurationData.SynchronizedModels.Any())
        {
            _logger.LogWarning("No synchronized models configured.");
            return true;
        }

        if (await _changeTrackingActivationManager.IsDatabaseChangeTrackingEnabledAsync() is false)
        {
            _logger.LogWarning("Database-ChangeTracking is not enabled.");
            return false;
        }

        foreach (var tableName in configurationData.SourceTables)
        {
            if (await _changeTrackingActivationManager.IsTableChangeTrackingEnabledAsync(tableName) is false)
            {
                _logger.LogWarning($"Database-ChangeTracking is not enabled on table '{tableName}'.");
                return false;
            }
        }

        foreach (var synchronizedModel in configurationData.SynchronizedModels)
            if (await _changeTrackingDefinitionManager.ChangeTrackingDefinitionExistsAsync(
                    synchronizedModel.ClassName) is false)
            {
                _logger.LogWarning(
                    $"ChangeTrackingDefinition not found for model '{synchronizedModel.ClassName}'.");
                return false;
            }

        // Every definition the activation manager returns is checked, not only those of configured
        // models. A definition for a model that is no longer configured still fails validation if
        // its setup is unfinished.
        var changeTrackingDefinitions =
            await _changeTrackingDefinitionActivationManager.GetChangeTrackingDefinitionsAsync();
        foreach (var changeTrackingDefinition in changeTrackingDefinitions)
            if (changeTrackingDefinition.ChangeTrackingSetupState !=
                Const.ChangeTrackingSetupState.Finished)
            {
                _logger.LogWarning(
                    $"ChangeTrackingDefinition setup not finished for model '{changeTrackingDefinition.ModelName}'.");
                return false;
            }

        // Tracking rows are keyed by RootClassName, while the definitions checked above use
        // ClassName, so models that share a root share one row.
        foreach (var synchronizedModel in configurationData.SynchronizedModels)
            if (await _changeTrackingManager.ChangeTrackingExistsAsync(synchronizedModel.RootClassName) is false)
            {
                _logger.LogWarning(
                    $"ChangeTracking not found for model '{synchronizedModel.RootClassName}'.");
                return false;
            }

        //Verification aid: a mapping pointing at a column that does not exist in its
        //(change) source can never detect that column. Reported as a warning only.
        await ReportUnknownMappingColumnsAsync(configurationData);

        return true;
    }

    private async Task ReportUnknownMappingColumnsAsync(IConfigurationData configurationData)
    {
        // Groups mappings by table name ignoring case, so 'Orders' and 'ORDERS' are checked as one
        // source against a single definition read.
        var mappingsPerTable = configurationData.SourceMappings
            .GroupBy(x => x.TableName, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        foreach (var tableMappings in mappingsPerTable)
        {
            var table = await ResolveTableAsync(tableMappings.Key);
            // A table whose definition could not be read was already logged by ResolveTableAsync
            // and is skipped here.
            if (table == null)
                continue;

            var existingColumns = table.Columns.Select(x => x.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Column names are compared ignoring case. Mapped columns Price, price and Qty checked
            // against table columns Qty and Id yield just Price, because Distinct keeps the first
            // spelling.
            var unknownColumns = tableMappings.Select(x => x.ColumnName).Where(x => existingColumns.Contains(x) is false)
                .Distinct(StringComparer.OrdinalIgnoreCase).Order().ToArray();

            if (unknownColumns.Length == 0)
                continue;

            //SC_ tables do not receive a column check at runtime: a mapping they contain
            //still detects correctly, it just does not describe the actual column layout.
            var detectionAlwaysFails =
                tableMappings.Key.StartsWith("SC_", StringComparison.OrdinalIgnoreCase) is false;

            // Structured logging template: the placeholders are filled from the following
            // arguments in order, and the impact text depends on the SC_ prefix check.
            _logger.LogWarning(
                "Change source '{TableName}' is mapped to {Count} column(s) that do not exist: {Columns}. {Impact} Correct or remove the row(s) in SC_Config_SingleSourceMappings (administration UI: 'Feldquellen (Single Source)').",
                tableMappings.Key, unknownColumns.Length, string.Join(", ", unknownColumns),
                detectionAlwaysFails
                    ? "Changes to the affected fields are never detected."
                    : "Detection still works (no column check on SC_ tables), but the mapping does not describe the actual source.");
        }
    }

    /// <summary>
    /// Any exception from reading the definition is logged and turned into null. One unreadable
    /// table then skips only its own column check and never fails validation.
    /// </summary>
    private async Task<ITable?> ResolveTableAsync(string? tableName)
    {
        try
        {
            return await _tableDefinitionManager.Value.GetAsync(tableName);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception,
                "Unable to read the definition of the change source '{TableName}' - its mapped columns could not be verified.",
                tableName);
            return null;
        }
    }
}
