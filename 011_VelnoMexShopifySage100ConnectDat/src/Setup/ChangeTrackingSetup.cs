/*
 * Prepares change tracking for the configured synchronized models and retries until the setup
 * validator accepts the result. Each pass first syncs change tracking definitions and tracking
 * rows with the configuration and cancels trackings left in progress. It then enables database
 * tracking, plus table tracking with column tracking on the needed tables, and finally marks
 * definitions finished. Within one pass, definitions move from Pending to InProgress to Finished,
 * and the validator rejects the pass unless every definition is Finished. IsSetup is the shared
 * flag that stops repeated runs once a pass has been validated.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Activation;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Setup;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Setup;

internal class ChangeTrackingSetup : IChangeTrackingSetup
{
    private readonly ILogger<ChangeTrackingSetup> _logger;
    /// <summary>
    /// Read through Value at each step, so the configuration is only resolved when setup first
    /// runs.
    /// </summary>
    private readonly Lazy<IConfigurationData> _configurationData;
    private readonly IChangeTrackingManager _changeTrackingManager;
    private readonly IChangeDetectionSetupValidator _changeDetectionSetupValidator;
    private readonly IChangeTrackingActivationManager _changeTrackingActivationManager;
    private readonly IChangeTrackingDefinitionManager _changeTrackingDefinitionManager;
    /// <summary>
    /// Additional sources of table names; each table they provide gets change tracking enabled
    /// alongside the configured source tables.
    /// </summary>
    private readonly IEnumerable<IChangeTrackingTableProvider> _changeTrackingTableProviders;

    public ChangeTrackingSetup(ILogger<ChangeTrackingSetup> logger, Lazy<IConfigurationData> configurationData,
        IChangeTrackingManager changeTrackingManager, IChangeDetectionSetupValidator changeDetectionSetupValidator,
        IChangeTrackingActivationManager changeTrackingActivationManager,
        IChangeTrackingDefinitionManager changeTrackingDefinitionManager,
        IEnumerable<IChangeTrackingTableProvider> changeTrackingTableProviders)
    {
        _changeTrackingActivationManager = changeTrackingActivationManager;
        _changeTrackingDefinitionManager = changeTrackingDefinitionManager;
        _changeDetectionSetupValidator = changeDetectionSetupValidator;
        _changeTrackingManager = changeTrackingManager;
        _configurationData = configurationData;
        _changeTrackingTableProviders = changeTrackingTableProviders;
        _logger = logger;
        IsSetup = false;
    }

    public bool IsSetup { get; private set; }

    /// <summary>
    /// Returns immediately once setup is done. A pass that throws is logged and retried, and a pass
    /// the validator rejects is retried the same way; both wait one second first.
    /// </summary>
    public async Task SetupAsync(CancellationToken cancellationToken)
    {
        if (IsSetup)
            return;

        while (!IsSetup)
        {
            // Cancellation is only checked here, at the start of each pass, and returning here
            // leaves IsSetup false.
            if (cancellationToken.IsCancellationRequested)
                return;

            try
            {
                await InitializeSetupAsync();
                await CancelInProgressModelsAsync();

                _logger.LogInformation("Connectivity ChangeDetection setup started...");

                await PerformSetupAsync();
                await CompleteSetupAsync();

                // Only a validated pass sets IsSetup and leaves the loop. A false result falls
                // through to the delay and then a full new pass.
                if (await _changeDetectionSetupValidator.IsSetupValidAsync(_configurationData.Value))
                {
                    IsSetup = true;
                    _logger.LogInformation("Connectivity ChangeDetection setup completed.");
                    break;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Connectivity ChangeDetection setup failed - retrying in 1s.");
            }


            // If cancellation is requested during this delay, Task.Delay throws
            // TaskCanceledException, which leaves the method instead of returning quietly.
            await Task.Delay(1000, cancellationToken);
            _logger.LogInformation("Retry Connectivity ChangeDetection setup...");
        }

        IsSetup = true;
    }

    /// <summary>
    /// Every tracking in state InProgress is set to Canceled with a restart message, and trackings
    /// in other states are left untouched.
    /// </summary>
    private async Task CancelInProgressModelsAsync()
    {
        var changeTrackings = (await _changeTrackingManager.GetChangeTrackingsAsync()).Where(x =>
            x.ProcessingState == ConnectivityProcessingState.InProgress);

        foreach (var changeTracking in changeTrackings)
            await _changeTrackingManager.UpdateChangeTrackingProcessingStateAsync(changeTracking,
                ConnectivityProcessingState.Canceled,
                "Cancelled after connecitivity restart.");
    }

    /// <summary>
    /// Definitions are synced before tracking rows. Both must exist before
    /// ActivateTableChangeTrackingAsync runs, because it throws when a model has no definition.
    /// </summary>
    private async Task InitializeSetupAsync()
    {
        await InitializeChangeTrackingDefinitionAsync();

        await InitializeChangeTrackingAsync();
    }

    private async Task InitializeChangeTrackingAsync()
    {
        foreach (var synchronizedModel in _configurationData.Value.SynchronizedModels)
            await UpdateChangeTrackingAsync(synchronizedModel.RootClassName);
    }

    /// <summary>
    /// Inserts only when no row exists for the root model, so models sharing one RootClassName
    /// create a single tracking row.
    /// </summary>
    private async Task UpdateChangeTrackingAsync(string modelName)
    {
        if (await _changeTrackingManager.ChangeTrackingExistsAsync(modelName) is false)
            await _changeTrackingManager.InsertChangeTrackingAsync(modelName);
    }

    private async Task PerformSetupAsync()
    {
        // Database tracking is enabled first, because SQL Server only allows table tracking once
        // the database has it.
        await ActivateDatabaseChangeTrackingAsync();

        await ActivateTableChangeTrackingAsync();
    }

    /// <summary>
    /// Inserts or updates a definition per model and deletes unconfigured ones. It then resets
    /// every remaining definition to Pending, so a definition only becomes Finished again if
    /// CompleteSetupAsync marks it in this pass.
    /// </summary>
    private async Task InitializeChangeTrackingDefinitionAsync()
    {
        var synchronizedModels = _configurationData.Value.SynchronizedModels;
        foreach (var synchronizedModel in synchronizedModels)
            await UpdateChangeTrackingDefinitionAsync(synchronizedModel.ClassName,
                synchronizedModel.RootClassName);


        // List.Contains compares strings exactly, so a stored definition whose model name differs
        // from the configured ClassName only in case is deleted.
        await DeleteObsoleteChangeTrackingDefinitionsAsync(
            synchronizedModels.Select(x => x.ClassName).ToList());

        var changeTrackingDefinitions =
            await _changeTrackingDefinitionManager.GetChangeTrackingDefinitionsAsync();
        foreach (var changeTrackingDefinition in changeTrackingDefinitions)
        {
            changeTrackingDefinition.ChangeTrackingSetupState = Const.ChangeTrackingSetupState.Pending;
            await _changeTrackingDefinitionManager.UpdateChangeTrackingDefinitionSetupStateAsync(
                changeTrackingDefinition);
        }
    }

    /// <summary>
    /// A new model gets a definition with its root. For an existing model, only a changed root
    /// model name is written back, and a definition that cannot be loaded is left alone.
    /// </summary>
    private async Task UpdateChangeTrackingDefinitionAsync(string modelName, string rootModelName)
    {
        if (await _changeTrackingDefinitionManager.ChangeTrackingDefinitionExistsAsync(modelName) is false)
        {
            await _changeTrackingDefinitionManager.InsertChangeTrackingDefinitionAsync(modelName, rootModelName);
        }
        else
        {
            var changeTrackingDefinition =
                await _changeTrackingDefinitionManager.GetChangeTrackingDefinitionAsync(modelName);

            if (changeTrackingDefinition == null)
                return;

            if (changeTrackingDefinition.RootModelName != rootModelName)
            {
                changeTrackingDefinition.RootModelName = rootModelName;

                await _changeTrackingDefinitionManager.UpdateChangeTrackingDefinitionRootModelAsync(
                    changeTrackingDefinition);
            }
        }
    }

    private async Task DeleteObsoleteChangeTrackingDefinitionsAsync(IList<string> synchronizedModelNames)
    {
        var changeTrackingDefinitions =
            await _changeTrackingDefinitionManager.GetChangeTrackingDefinitionsAsync();

        foreach (var changeTrackingDefinition in changeTrackingDefinitions)
            if (!synchronizedModelNames.Contains(changeTrackingDefinition.ModelName))
                await _changeTrackingDefinitionManager.DeleteChangeTrackingDefinitionAsync(
                    changeTrackingDefinition.ModelName);
    }


    /// <summary>
    /// One flag covers all source tables: if any single table lacks table or column tracking, no
    /// definition is marked Finished. With three source tables and one lacking column tracking,
    /// every definition stays InProgress, the validator rejects the pass, and setup retries.
    /// </summary>
    private async Task CompleteSetupAsync()
    {
        var isTableChangeTrackingEnabled = true;
        foreach (var tableName in _configurationData.Value.SourceTables)
            if (!await _changeTrackingActivationManager.IsTableChangeTrackingEnabledAsync(tableName) ||
                !await _changeTrackingActivationManager.IsColumnChangeTrackingEnabledAsync(tableName))
                isTableChangeTrackingEnabled = false;

        // Models whose definition is missing are skipped here and later fail the validator's
        // existence check.
        foreach (var synchronizedModel in _configurationData.Value.SynchronizedModels)
            if (await _changeTrackingDefinitionManager.ChangeTrackingDefinitionExistsAsync(
                    synchronizedModel.ClassName) &&
                isTableChangeTrackingEnabled)
            {
                var changeTrackingDefinition =
                    await _changeTrackingDefinitionManager.GetChangeTrackingDefinitionAsync(synchronizedModel
                        .ClassName);
                if (changeTrackingDefinition != null)
                {
                    changeTrackingDefinition.ChangeTrackingSetupState = Const.ChangeTrackingSetupState.Finished;
                    changeTrackingDefinition.ChangeTrackingSetupDescription = "Finished";
                    await _changeTrackingDefinitionManager.UpdateChangeTrackingDefinitionSetupStateAsync(
                        changeTrackingDefinition);
                }
            }
    }

    private async Task ActivateDatabaseChangeTrackingAsync()
    {
        if (await _changeTrackingActivationManager.IsDatabaseChangeTrackingEnabledAsync())
            return;

        await _changeTrackingActivationManager.EnableDatabaseChangeTrackingAsync();
    }

    /// <summary>
    /// First marks each configured model's definition InProgress. A missing definition throws
    /// ArgumentNullException, which aborts the pass and is caught by the retry loop in SetupAsync.
    /// </summary>
    private async Task ActivateTableChangeTrackingAsync()
    {
        foreach (var synchronizedModel in _configurationData.Value.SynchronizedModels)
        {
            var changeTrackingDefinition =
                await _changeTrackingDefinitionManager.GetChangeTrackingDefinitionAsync(synchronizedModel
                    .ClassName);

            ArgumentNullException.ThrowIfNull(changeTrackingDefinition);

            changeTrackingDefinition.ChangeTrackingSetupState =
                Const.ChangeTrackingSetupState.InProgress;
            changeTrackingDefinition.ChangeTrackingSetupDescription = "InProgress";
            await _changeTrackingDefinitionManager.UpdateChangeTrackingDefinitionSetupStateAsync(
                changeTrackingDefinition);
        }

        // Table names can repeat across the configured, fixed and provider lists. The checks in
        // EnableTableChangeTrackingAsync make a second call for a table that already has column
        // tracking do nothing.
        foreach (var tableName in _configurationData.Value.SourceTables)
            await EnableTableChangeTrackingAsync(tableName);

        // These tables are enabled on every pass, whether or not any configured model uses them.
        await EnableTableChangeTrackingAsync("[dbo].[KHKPreislistenArtikel]");
        await EnableTableChangeTrackingAsync("[dbo].[KHKRabattlistenArtikel]");
        await EnableTableChangeTrackingAsync("[dbo].[SC_ArticleDiscounts]");
        await EnableTableChangeTrackingAsync("[dbo].[KHKSammelmappen]");
        await EnableTableChangeTrackingAsync("[dbo].[KHKVKVorgaengePositionen]");
        await EnableTableChangeTrackingAsync("[dbo].[KHKVKVorgaenge]");
        await EnableTableChangeTrackingAsync("[dbo].[KHKVKBelegePositionen]");

        foreach (var tableProvider in _changeTrackingTableProviders)
        foreach (var tableName in tableProvider.Tables)
            await EnableTableChangeTrackingAsync(tableName);
    }

    /// <summary>
    /// Handles three cases. An untracked table is enabled, and a tracked table with column tracking
    /// is left as is. A tracked table without column tracking is disabled and enabled again,
    /// relying on the enable call to include column tracking, which CompleteSetupAsync then checks.
    /// </summary>
    private async Task EnableTableChangeTrackingAsync(string tableName)
    {
        if (await _changeTrackingActivationManager.IsTableChangeTrackingEnabledAsync(tableName) is false)
        {
            await _changeTrackingActivationManager.EnableTableChangeTrackingAsync(tableName);
            return;
        }

        if (await _changeTrackingActivationManager.IsColumnChangeTrackingEnabledAsync(tableName))
            return;

        _logger.LogInformation($"ChangeTracking on table '{tableName}' has no columnstracking.");

        // In SQL Server, disabling change tracking on a table discards the changes recorded for it
        // so far.
        await _changeTrackingActivationManager.DisableTableChangeTrackingAsync(tableName);

        _logger.LogInformation($"Disabled changetracking on table '{tableName}'.");

        await _changeTrackingActivationManager.EnableTableChangeTrackingAsync(tableName);

        _logger.LogInformation(
            $"Enabled changetracking with columnstracking on table '{tableName}'.");
    }
}
