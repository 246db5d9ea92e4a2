/*
 * Records pending change operations for configured synchronized models and maintains
 * change-request rows in the database. SaveOperationsAsync either hands a model to a matching
 * queue processor or loads the model's change tracking record. In the second case it builds one
 * insert command from source table definitions, the model's view name and its office-line key
 * columns, and root models then get a duplicate-deletion pass. Change requests created from
 * transfer errors, or updated later, get a processing priority looked up from the model's
 * configured ProcessingPriority by request source. The bulk, batch, waiter and async-operation
 * members pass straight through to the change-request context.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Domain;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Provider;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Domain;

/// <summary>
///     Class for processing change requests.
/// </summary>
internal class ChangeTrackingDomain(
    IDatabaseContext context,
    IPrimaryKeyManager primaryKeyManager,
    ILogger<ChangeTrackingDomain> logger,
    IChangeRequestContext changeRequestContext,
    Lazy<IConfigurationData> configurationData,
    IModelViewNameProvider modelViewNameProvider,
    IChangeRequestsManager changeRequestsManager,
    IChangeTrackingManager changeTrackingManager,
    ITableDefinitionManager tableDefinitionManager,
    IEnumerable<IModelChangeQueueProcessor>? modelPreProcessors = null)
    : IChangeTrackingDomain
{
    private readonly IDatabaseContext _context = context;
    private readonly ILogger<ChangeTrackingDomain> _logger = logger;
    private readonly IChangeRequestContext _changeRequestContext = changeRequestContext;
    private readonly IPrimaryKeyManager _primaryKeyManager = primaryKeyManager;
    /// <summary>
    /// Wrapped in Lazy, so configuration is only resolved on the first access to Value, which
    /// happens inside the model lookups rather than at construction.
    /// </summary>
    private readonly Lazy<IConfigurationData> _configurationData = configurationData;
    private readonly IChangeTrackingManager _changeTrackingManager = changeTrackingManager;
    private readonly IChangeRequestsManager _changeRequestsManager = changeRequestsManager;
    private readonly IModelViewNameProvider _modelViewNameProvider = modelViewNameProvider;
    private readonly ITableDefinitionManager _tableDefinitionManager = tableDefinitionManager;
    /// <summary>
    /// A null processor sequence becomes an empty array, so the query in SaveOperationsAsync and
    /// the override loop after an insert need no null checks; the sequence is enumerated once,
    /// here.
    /// </summary>
    private readonly IModelChangeQueueProcessor[] _modelChangeQueueProcessors = modelPreProcessors?.ToArray() ?? [];

    #region internal functions

    /// <summary>
    /// Returns true when a processor took the model or the insert completed, and false when no
    /// change tracking record exists or SavePendingOperationsAsync fails one of its checks.
    /// </summary>
    private async Task<bool> SaveOperationsAsync(SynchronizedModel synchronizedModel)
    {
        // Only processors that accept the class name are considered; OrderBy sorts ascending, so
        // with priorities 5 and 2 the processor with 2 wins, and ties keep registration order
        // because OrderBy is stable.
        var changeQueueProcessor = _modelChangeQueueProcessors
            .Where(x => x.CanProcess(synchronizedModel.ClassName))
            .OrderBy(x => x.Priority)
            .FirstOrDefault();

        if (changeQueueProcessor != null)
        {
            // When a processor handles the model, the built-in insert, the name overrides and the
            // duplicate deletion are all skipped.
            await changeQueueProcessor.ProcessChangeTrackingChangesAsync(synchronizedModel.ClassName);
            return true;
        }

        var changeTracking = await _changeTrackingManager.GetChangeTrackingAsync(synchronizedModel.ClassName);

        // A missing change tracking record yields false instead of an exception, unlike
        // SetChangeTrackingStateAsync, which throws in the same case.
        if (changeTracking == null)
            return false;

        return await SavePendingOperationsAsync(changeTracking, synchronizedModel);
    }

    /// <summary>
    /// With deleteOperations true the source tables come from GetSourceTableNames (own tables plus
    /// child mapping tables); otherwise the model's CompleteSourceTables are used as given.
    /// </summary>
    private async Task<bool> SavePendingOperationsAsync(ChangeTracking changeTracking, SynchronizedModel synchronizedModel, bool deleteOperations = false)
    {
        var modelName = synchronizedModel.ClassName;
        // A model counts as root when its class name equals its root class name ignoring case;
        // only root models reach the duplicate deletion below.
        var isRootModel = string.Equals(modelName, synchronizedModel.RootClassName, StringComparison.InvariantCultureIgnoreCase);

        var sourceTableNames = deleteOperations ? GetSourceTableNames(synchronizedModel) : synchronizedModel.CompleteSourceTables;

        // Each validation failure below logs an error and returns false before any command is
        // sent, so nothing is written for a misconfigured model.
        if (!sourceTableNames.Any())
        {
            _logger.LogError("No SourceTables found for '" + modelName + "'.");
            return false;
        }

        var primaryKeyDefinition = await _primaryKeyManager.GetPrimaryKeyDefinitionAsync(modelName);

        if (primaryKeyDefinition == null)
        {
            _logger.LogError("No PrimaryKeyDefinition found for '" + modelName + "'.");
            return false;
        }

        // The office-line key columns are passed to the insert builder, and their count is reused
        // by the duplicate-deletion command.
        var officeLineKeyDefinition = primaryKeyDefinition.PrimaryKeyColumnsOfficeLine;

        if (!officeLineKeyDefinition.Any())
        {
            _logger.LogError("No OfficeLine PrimaryKeyDefinition found for '" + modelName + "'.");
            return false;
        }

        var viewName = await _modelViewNameProvider.ProvideViewNameAsync(modelName);

        // Definitions are fetched one per table name, in the order the names are enumerated.
        var sourceTableDefinitions = await GetSourceTableDefinitionsAsync(sourceTableNames);

        var command = await ChangeRequestCommandBuilder.GetInsertPendingOperationsCommandAsync(
            synchronizedModel,
            changeTracking,
            deleteOperations,
            sourceTableDefinitions,
            viewName,
            officeLineKeyDefinition);

        // The timeout is 300 seconds, set explicitly on this command and again on the
        // duplicate-deletion command.
        command.CommandTimeout = 300;

        await _context.ExecuteNonQueryAsync(command);

        // Every registered processor gets the override call after the insert, not only those whose
        // CanProcess accepts this model, and they run sequentially.
        foreach (var item in _modelChangeQueueProcessors)
        {
            await item.ApplyModelNameOverridesAsync(modelName);
        }

        // Child models end here with success; their rows are inserted but duplicates are not
        // removed.
        if (!isRootModel)
            return true;

        // depth 1 only because its difficult to determine duplicates in recursive relations.
        // e.g. when a child relation has a junction table which also matches the parent
        try
        {
            var deleteDuplicatesCommand = ChangeRequestCommandBuilder.GetDeleteDuplicateOperationsCommand(modelName, officeLineKeyDefinition.Count);
            deleteDuplicatesCommand.CommandTimeout = 300;
            await _context.ExecuteNonQueryAsync(deleteDuplicatesCommand);
        }
        catch (Exception ex)
        {
            // A failed duplicate deletion is only logged as a warning, so the method still returns
            // true because the insert itself already succeeded.
            _logger.LogWarning($"Delete {modelName} ChangeRequest Duplicates failed: {ex.Message}", ex);
        }

        return true;
    }

    #endregion

    #region external functions

    /// <summary>
    /// The name must match ClassName exactly and case-sensitively; an unknown name throws rather
    /// than returning false.
    /// </summary>
    public async Task<bool> SavePendingOperationsByModelNameAsync(string modelName)
    {
        // find SynchronizedModel by name (ensure it exists)
        var settings = _configurationData.Value.SynchronizedModels;
        var synchronizedModel = settings.FirstOrDefault(x => x.ClassName == modelName);

        if (synchronizedModel == null)
            throw new Exception($"Synchronized model '{modelName}' not found.");

        return await SaveOperationsAsync(synchronizedModel);
    }

    /// <summary>
    /// Each transfer error becomes a change-request object whose priority is set from its model and
    /// source. The builder may return several commands for the list, and they run one after
    /// another. The method returns true whenever no exception propagates.
    /// </summary>
    public async Task<bool> SavePendingProcessingErrorsAsync(ICollection<DataTransferError> transferErrors)
    {
        var changeRequestObjects = transferErrors
            .Select(x =>
            {
                var obj = _changeRequestsManager.CreateChangeRequestObject(x);
                obj.ProcessingPriority = GetChangeRequestProcessingPriority(obj.ModelName, obj.Source);
                return obj; 
            })
            .ToList();

        var commands = ChangeRequestCommandBuilder.GetChangeRequestInsertCommand(changeRequestObjects);

        _logger.LogError($"Received {commands.Count} sql queries for {changeRequestObjects.Count} change requests");

        foreach (var command in commands)
        {
            await _context.ExecuteNonQueryAsync(command);
        }

        return true;
    }

    /// <summary>
    /// Priority is recomputed per request from its model and source, and one update command is
    /// executed per request in sequence. A model name that is not configured makes the priority
    /// lookup throw and stops the loop.
    /// </summary>
    public async Task UpdateChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests)
    {
        foreach (var request in changeRequests)
        {
            var priority = GetChangeRequestProcessingPriority(request.ModelName, request.Source);
            var command = ChangeRequestCommandBuilder.UpdateChangeRequestObject(request, priority);
            await _context.ExecuteNonQueryAsync(command);
        }
    }

    /// <summary>
    /// Requests are deleted one at a time by Guid through the change-requests manager, in
    /// collection order.
    /// </summary>
    public async Task DeleteChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests)
    {
        foreach (var request in changeRequests)
        {
            await _changeRequestsManager.DeleteChangeRequestObjectAsync(request.Guid);
        }
    }

    /// <summary>
    /// Parking and releasing waiters are delegated unchanged to the change-request context.
    /// </summary>
    public async Task ParkWaitersAsync(IReadOnlyCollection<Guid> changeRequestGuids, string parentModelName)
    {
        await _changeRequestContext.ParkWaitersAsync(changeRequestGuids, parentModelName);
    }

    public async Task<int> ReleaseWaitersAsync(short shopId, string parentModelName)
    {
        return await _changeRequestContext.ReleaseWaitersAsync(shopId, parentModelName);
    }

    /// <summary>
    /// Finished first advances the last change tracking version to the record's target version and
    /// only then saves the state. The other listed states change no version, and an unlisted value
    /// logs an error but is still saved below.
    /// </summary>
    public async Task SetChangeTrackingStateAsync(string modelName, ConnectivityProcessingState state, string? description = null)
    {
        var changeTracking = await _changeTrackingManager.GetChangeTrackingAsync(modelName);
        if (changeTracking == null)
            throw new InvalidOperationException($"Unable to get change tracking for '{modelName}'!");

        switch (state)
        {
            case ConnectivityProcessingState.Finished:
                await _changeTrackingManager.UpdateLastChangeTrackingVersionAsync(changeTracking, changeTracking.TargetChangeTrackingVersion);
                break;
            case ConnectivityProcessingState.Pending:
            case ConnectivityProcessingState.InProgress:
            case ConnectivityProcessingState.Completed:
            case ConnectivityProcessingState.Error:
            case ConnectivityProcessingState.Waiting:
            case ConnectivityProcessingState.CustomBatchWating:
            case ConnectivityProcessingState.ShopifyPolling:
            case ConnectivityProcessingState.SystemError:
                break;
            default:
                _logger.LogError("Unknown ConnectivityProcessingState.");
                break;
        }

        await _changeTrackingManager.UpdateChangeTrackingProcessingStateAsync(changeTracking, state, description);
    }

    /// <summary>
    /// Recognises fewer states than SetChangeTrackingStateAsync: CustomBatchWating, ShopifyPolling
    /// and SystemError fall to the default branch and log an error, yet the state is still saved
    /// afterwards.
    /// </summary>
    public async Task SetChangeTrackingStateAsync2(string modelName, ConnectivityProcessingState state, string? description = null)
    {
        var changeTracking = await _changeTrackingManager.GetChangeTrackingAsync(modelName);
        if (changeTracking == null)
            throw new InvalidOperationException($"Unable to get change tracking for '{modelName}'!");

        switch (state)
        {
            case ConnectivityProcessingState.Finished:
                await _changeTrackingManager.UpdateLastChangeTrackingVersionAsync(changeTracking, changeTracking.TargetChangeTrackingVersion);
                break;
            case ConnectivityProcessingState.Pending:
            case ConnectivityProcessingState.InProgress:
            case ConnectivityProcessingState.Completed:
            case ConnectivityProcessingState.Error:
            case ConnectivityProcessingState.Waiting:
                break;
            default:
                _logger.LogError("Unknown ConnectivityProcessingState.");
                break;
        }

        await _changeTrackingManager.UpdateChangeTrackingProcessingStateAsync(changeTracking, state, description);
    }


    /// <summary>
    /// This method and the ones that follow in this region return the change-request context's
    /// result without changing it.
    /// </summary>
    public async Task<bool> MarkAsBulkAsync(string bulkId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests)
    {
        return await _changeRequestContext.MarkAsBulkAsync(bulkId, operationType, changeRequests);
    }

    public async Task<bool> MarkAsBatchWaitingAsync(Guid batchUId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string?> shopifyIds)
    {
        return await _changeRequestContext.MarkAsBatchWaitingAsync(batchUId, operationType, changeRequests, shopifyIds);
    }

    public async Task<bool> MarkAsProductOperationAsync(CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string?> operationIds)
    {
        return await _changeRequestContext.MarkAsProductOperationAsync(operationType, changeRequests, operationIds);
    }

    /// <summary>
    /// The count comes from the context's GetPendingBulkRequestsAsync for the given shop.
    /// </summary>
    public async Task<int> GetWaitingBulkOperationsCountAsync(short shopId)
    {
        return await _changeRequestContext.GetPendingBulkRequestsAsync(shopId);
    }

    public async Task<IConnectivityChangeRequest[]> GetPendingAsyncOperationsAsync(ConnectivityProcessingState waitingState)
    {
        return await _changeRequestContext.GetPendingAsyncOperationsAsync(waitingState);
    }
    #endregion

    #region helper functions

    /// <summary>
    /// Tracks relations and returns all relevant source table names of the whole tree
    /// </summary>
    private HashSet<string> GetSourceTableNames(SynchronizedModel synchronizedModel)
    {
        // The set ignores case, so table names that differ only in letter case from the model or
        // its children are kept once.
        var sourceTableNames = synchronizedModel.SourceTables.ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var childModel in synchronizedModel.Relations)
        {
            // A child is matched by class name and must name this model as its root; children
            // configured under another root, or missing entirely, add nothing.
            var childSynchronizedModel = _configurationData.Value.SynchronizedModels
                    .FirstOrDefault(x => x.ClassName == childModel && x.RootClassName == synchronizedModel.ClassName);

            // Children contribute the table names of their SourceMappings, while the model itself
            // contributes its SourceTables.
            childSynchronizedModel?.SourceMappings.ForEach(x => sourceTableNames.Add(x.TableName));
        }

        return sourceTableNames;
    }

    /// <summary>
    /// Gets all relevant ITable(sdk models) defines by the sourceTableNames
    /// </summary>
    private async Task<IList<ITable>> GetSourceTableDefinitionsAsync(IEnumerable<string> sourceTableNames)
    {
        var sourceTableDefinitions = new List<ITable>();

        foreach (var sourceTableName in sourceTableNames)
        {
            var definition = await _tableDefinitionManager.GetAsync(sourceTableName);
            sourceTableDefinitions.Add(definition);
        }
        return sourceTableDefinitions;
    }

    /// <summary>
    /// Collects the SourceTables of each related model and of its children that share the related
    /// model's root class name; related models that are not configured are skipped.
    /// </summary>
    private IList<string> GetModelRelationsSourceTableNames(IList<string> modelRelations)
    {
        var names = new List<string>();

        foreach (var modelRelation in modelRelations)
        {
            var model = _configurationData.Value.SynchronizedModels
                .FirstOrDefault(x => x.ClassName == modelRelation);

            if (model != null)
            {
                names.AddRange(model.SourceTables);

                foreach (var childModel in model.Relations)
                {
                    var childSynchronizedModel = _configurationData.Value.SynchronizedModels
                        .FirstOrDefault(x => x.ClassName == childModel && x.RootClassName == model.RootClassName);

                    if (childSynchronizedModel != null)
                        names.AddRange(childSynchronizedModel.SourceTables);
                }
            }
        }

        // Distinct uses the default case-sensitive comparison and keeps first occurrences in
        // order, unlike the case-insensitive set in GetSourceTableNames.
        var distinctNames = names.Distinct().ToList();

        return distinctNames;
    }

    /// <summary>
    /// A null, empty or whitespace model name gives priority 0 without a configuration lookup; an
    /// unknown non-empty name throws through GetSynchronizedModelByModelName.
    /// </summary>
    private int GetChangeRequestProcessingPriority(string modelName, ChangeRequestSource changeRequestSource)
    {
        if (String.IsNullOrWhiteSpace(modelName))
            return 0;

        var synchronizedModel = GetSynchronizedModelByModelName(modelName);

        ProcessingPriority priority = synchronizedModel.ProcessingPriority;

        // PendingOperation and RealTimeHandler share the real-time value, and any source not
        // listed also falls back to it; RealtimeLimitExceeded maps to the mass-insert value.
        switch (changeRequestSource)
        {
            case ChangeRequestSource.PendingOperation:
            case ChangeRequestSource.RealTimeHandler:
                return priority.RealTimeProcessingPriorityValue;

            case ChangeRequestSource.ManualInsertion:
                return priority.ManualInsertProcessingPriorityValue;

            case ChangeRequestSource.RealtimeLimitExceeded:
                return priority.MassInsertProcessingPriorityValue;

            case ChangeRequestSource.ProcessingError:
                return priority.ErrorProcessingPriorityValue;

            case ChangeRequestSource.SystemError:
                return priority.SystemErrorProcessingPriorityValue;

            default:
                return priority.RealTimeProcessingPriorityValue;
        }
    }

    /// <summary>
    /// Takes the first configured model whose ClassName matches exactly and throws when none does,
    /// so callers never receive null.
    /// </summary>
    private SynchronizedModel GetSynchronizedModelByModelName(string modelName)
    {
        var synchronizedModel = _configurationData.Value.SynchronizedModels.FirstOrDefault(x => x.ClassName == modelName);

        if (synchronizedModel == null)
            throw new Exception($"Synchronized model '{modelName}' not found.");

        return synchronizedModel;
    }

    #endregion
}
