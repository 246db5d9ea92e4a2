/*
 * Decides which change tracking rows need a sync run. It compares the SQL Server change tracking
 * version with the lowest version recorded in SC_ChangeTracking. When they differ, it asks each
 * configured source table whether it changed in that range and maps changed tables to the root
 * class names of the synchronized models using them. Rows not in progress are then marked Pending,
 * with the new target version and the detection time, when their model changed. Otherwise they are
 * marked Finished, with both target and last versions moved to the current version. Manager
 * updates run one at a time in row order.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Data;

internal class PreProcessingDataManager : IPreProcessingDataManager
{
    #region Properties

    private readonly ILogger _logger;
    private readonly IDatabaseContext _databaseContext;
    private readonly Lazy<IConfigurationData> _configurationData;
    private readonly IChangeTrackingManager _changeTrackingManager;
    #endregion Properties

    #region constructors

    public PreProcessingDataManager(IDatabaseContext databaseContext, ILogger<PreProcessingDataManager> logger, Lazy<IConfigurationData> configurationData, IChangeTrackingManager changeTrackingManager)
    {
        _changeTrackingManager = changeTrackingManager;
        _configurationData = configurationData;
        _databaseContext = databaseContext;
        _logger = logger;
    }

    #endregion Constructors

    #region Public Methods

    public async Task ScheduleChangeTrackingAsync(CancellationToken cancellationToken)
    {
        // Each exit below leaves every row untouched, including rows for unchanged models.
        long currentChangeTrackingVersion = await GetCurrentChangeTrackingVersionAsync();
        long minLastChangeTrackingVersion = await GetMinLastChangeTrackingVersionAsync();

        // Equal versions, for example both 120, mean even the most outdated row is current, so no
        // table query is needed.
        if (minLastChangeTrackingVersion == currentChangeTrackingVersion)
        {
            return;
        }

        var changedModels = await GetModelNamesWithChangesAsync(currentChangeTrackingVersion, minLastChangeTrackingVersion);

        if (!changedModels.Any())
        {
            return;
        }

        var changeTrackings = await _changeTrackingManager.GetChangeTrackingsAsync();
        // In-progress rows are skipped so an active run is not reset to Pending or Finished.
        changeTrackings = changeTrackings.Where(x => x.ProcessingState != ConnectivityProcessingState.InProgress).ToList();

        if (!changeTrackings.Any())
        {
            return;
        }

        await ProcessChangeTrackingsAsync(changedModels, changeTrackings, currentChangeTrackingVersion, cancellationToken);
    }

    #endregion Public Methods

    #region Private Methods

    private async Task ProcessChangeTrackingsAsync(HashSet<string> changedModels, List<ChangeTracking> changeTrackings, long currentChangeTrackingVersion, CancellationToken cancellationToken)
    {
        foreach (var changeTracking in changeTrackings)
        {
            // Cancellation is checked only between rows. A started row finishes all three updates,
            // and rows handled earlier keep their new state.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (changedModels.Contains(changeTracking.ModelName))
            {
                // LastChangeTrackingVersion is left as is here, so this row keeps the minimum low
                // for later passes.
                await _changeTrackingManager.UpdateChangeTrackingProcessingStateAsync(changeTracking, ConnectivityProcessingState.Pending);
                await _changeTrackingManager.UpdateTargetChangeTrackingVersionAsync(changeTracking, currentChangeTrackingVersion);
                await _changeTrackingManager.UpdateLastDetectedChangeAsync(changeTracking, DateTime.Now);
            }
            else
            {
                // Unchanged models are moved forward: last version 100 with current 120 becomes
                // 120. This way they stop holding the minimum down.
                await _changeTrackingManager.UpdateChangeTrackingProcessingStateAsync(changeTracking, ConnectivityProcessingState.Finished);
                await _changeTrackingManager.UpdateTargetChangeTrackingVersionAsync(changeTracking, currentChangeTrackingVersion);
                await _changeTrackingManager.UpdateLastChangeTrackingVersionAsync(changeTracking, currentChangeTrackingVersion);
            }
        }
    }

    private async Task<long> GetCurrentChangeTrackingVersionAsync()
    {
        // ISNULL turns a NULL version into 0, and any scalar that is not a long also yields 0.
        SqlCommand command = new SqlCommand("SELECT ISNULL(CHANGE_TRACKING_CURRENT_VERSION(), 0) AS CT_CurrentVersion");
        return await _databaseContext.ExecuteScalarAsync(command) is long result ? result : 0;
    }

    private async Task<long> GetMinLastChangeTrackingVersionAsync()
    {
        // ISNULL inside MIN makes a row with no version count as 0. An empty table yields NULL,
        // which fails the long check and gives 0.
        SqlCommand command = new SqlCommand("SELECT MIN(ISNULL([LastChangeTrackingVersion], 0)) FROM [dbo].[SC_ChangeTracking]");
        return await _databaseContext.ExecuteScalarAsync(command) is long result ? result : 0;
    }

    private async Task<HashSet<string>> GetModelNamesWithChangesAsync(long currentChangeTrackingVersion, long minLastChangeTrackingVersion)
    {
        // Model names are collected case-insensitively, so differently cased root class names
        // count once.
        HashSet<string> changedModels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Check for changes in SourceTables
        foreach (var sourceTable in _configurationData.Value.SourceTables)
        {
            // Mappings are matched to the table by name, ignoring case.
            var sourceTableMappings = _configurationData.Value.SourceMappings.Where(x => x.TableName.Equals(sourceTable, StringComparison.OrdinalIgnoreCase)).ToArray();

            if (await HasTableChangesAsync(currentChangeTrackingVersion, minLastChangeTrackingVersion, sourceTable, sourceTableMappings))
            {
                // Each synchronized model listing this table among its complete source tables adds
                // its root class name.
                _configurationData.Value.SynchronizedModels
                    .Where(x => x.CompleteSourceTables.Contains(sourceTable))
                    .Select(x => x.RootClassName).Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList().ForEach(m => changedModels.Add(m));
            }
        }

        return changedModels;
    }

    private async Task<bool> HasTableChangesAsync(long currentChangeTrackingVersion, long minLastChangeTrackingVersion, string tableName, IEnumerable<Context.Sdk.Model.SourceMapping> sourceTableMappings)
    {
        var command = ChangeTrackingCommandBuilder.GetChangeTrackingSchedulerCommand(currentChangeTrackingVersion, minLastChangeTrackingVersion, tableName, sourceTableMappings);
        // Only an int scalar above zero counts as a change; null or any other type reads as no
        // change.
        return await _databaseContext.ExecuteScalarAsync(command) is int result && result > 0;
    }

    #endregion Private Methods
}
