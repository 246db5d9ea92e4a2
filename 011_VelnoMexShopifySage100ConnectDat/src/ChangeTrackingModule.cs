/*
 * Exposes change tracking to the processing pipeline as an IChangeDetectionModule, mostly by
 * passing each call straight to the setup, domain, manager and child-provider services it is
 * given. Its own logic is choosing which model's pending changes to process next. That choice
 * reads all change-tracking rows, waits while any model is in progress, and prefers high-priority
 * models, then middle-priority models, then any model, taking the lowest target version within the
 * chosen group. The priority groups come from configuration and are built once, on first use.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Domain;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Setup;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using ChildProviderManager = VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Data.ChildProviderManager;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection;

internal class ChangeTrackingModule : IChangeDetectionModule
{
    private readonly ChildProviderManager _childProviderManager;
    private readonly IChangeTrackingSetup _changeTrackingSetup;
    /// <summary>
    /// Configuration is lazy so building this module does not load it; it is first read when a
    /// priority list is needed.
    /// </summary>
    private readonly Lazy<IConfigurationData> _configurationData;
    private readonly IChangeTrackingDomain _changeTrackingDomain;
    private readonly IChangeTrackingManager _changeTrackingManager;
    private readonly IChangeRequestsManager _changeRequestsManager;
    private readonly IPreProcessingDataManager _preProcessingDataManager;
    /// <summary>
    /// Names of synchronized models configured as high priority, built once on first access and
    /// then kept for the life of this instance.
    /// </summary>
    private readonly Lazy<List<string>> _highPrioModels;
    private readonly Lazy<List<string>> _middlePrioModels;

    public ChangeTrackingModule(
        IChangeTrackingSetup changeTrackingSetup,
        ChildProviderManager childProviderManager,
        IChangeTrackingDomain changeTrackingDomain,
        Lazy<IConfigurationData> configurationData,
        IChangeTrackingManager changeTrackingManager,
        IChangeRequestsManager changeRequestsManager,
        IPreProcessingDataManager preProcessingDataManager)
    {
        _preProcessingDataManager = preProcessingDataManager;
        _changeRequestsManager = changeRequestsManager;
        _changeTrackingManager = changeTrackingManager;
        _childProviderManager = childProviderManager;
        _changeTrackingDomain = changeTrackingDomain;
        _changeTrackingSetup = changeTrackingSetup;
        _configurationData = configurationData;
        // These lambdas only run when .Value is first read, so configuration stays unread until a
        // pending model actually has to be chosen.
        _middlePrioModels = new Lazy<List<string>>(() => GetModelListByPriority(ConnectivityModelPriority.Middle));
        _highPrioModels = new Lazy<List<string>>(() => GetModelListByPriority(ConnectivityModelPriority.High));
    }

    /// <summary>
    /// Runs the setup first and then reports the setup service's IsSetup flag, so the result
    /// reflects the state after this run.
    /// </summary>
    public async Task<bool> SetupAsync(CancellationToken cancellationToken)
    {
        await _changeTrackingSetup.SetupAsync(cancellationToken);
        return _changeTrackingSetup.IsSetup;
    }

    /// <summary>
    /// Hands scheduling of pending change tracking to the pre-processing data manager; nothing is
    /// returned or checked here.
    /// </summary>
    public async Task SchedulePendingChangesAsync(CancellationToken cancellationToken)
    {
        await _preProcessingDataManager.ScheduleChangeTrackingAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when there is nothing to start: either no model is pending, or some model is
    /// still in progress, so at most one model is handed out at a time.
    /// </summary>
    public async Task<string?> GetPendingModelNameAsync(CancellationToken cancellationToken)
    {
        var changeTrackings = await _changeTrackingManager.GetChangeTrackingsAsync();

        // All on an empty list is true, so having no change-tracking rows also yields null.
        var allProcessed = changeTrackings.All(x => x.ProcessingState != ConnectivityProcessingState.Pending);
        if (allProcessed)
        {
            return null;
        }

        // Even with pending models waiting, one InProgress row blocks all others until its state
        // changes through SetConnectivityProcessingStateAsync.
        var anyAwaiting = changeTrackings.Any(x => x.ProcessingState == ConnectivityProcessingState.InProgress);
        if (anyAwaiting)
        {
            return null;
        }

        // At this point at least one row is pending, so the selection below has a candidate.
        return GetPendingChangeTracking(changeTrackings)?.ModelName;
    }

    public async Task SetConnectivityProcessingStateAsync(string modelName, ConnectivityProcessingState processingState, string description)
    {
        await _changeTrackingDomain.SetChangeTrackingStateAsync(modelName, processingState, description);
    }

    public async Task<bool> SavePendingOperationsAsync(string modelName)
    {
        return await _changeTrackingDomain.SavePendingOperationsByModelNameAsync(modelName);
    }

    public async Task<bool> SetBulkOperationAsync(string bulkId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests)
    {
        return await _changeTrackingDomain.MarkAsBulkAsync(bulkId, operationType, changeRequests);
    }

    public async Task<bool> SetBatchOperationAsync(Guid batchUId, CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string> shopifyIds)
    {
        return await _changeTrackingDomain.MarkAsBatchWaitingAsync(batchUId, operationType, changeRequests, shopifyIds);
    }

    public async Task<bool> SetProductOperationAsync(CrudOperationType operationType, SortedList<int, IConnectivityChangeRequest> changeRequests, SortedList<int, string> operationIds)
    {
        return await _changeTrackingDomain.MarkAsProductOperationAsync(operationType, changeRequests, operationIds);
    }

    public async Task<int> GetWaitingBulkOperationsCountAsync(short shopId)
    {
        return await _changeTrackingDomain.GetWaitingBulkOperationsCountAsync(shopId);
    }

    public async Task<IConnectivityChangeRequest[]> GetPendingAsyncOperationsAsync(ConnectivityProcessingState waitingState, CancellationToken cancellationToken)
    {
        return await _changeTrackingDomain.GetPendingAsyncOperationsAsync(waitingState);
    }

    public async Task<bool> CreateChildrenAsync(string modelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
    {
        return await _childProviderManager.ProvideChildObjectsAsync(modelName, operationType, modelKeyMappings);
    }

    public async Task<IConnectivityChangeRequest[]> GetPendingChangeRequestsAsync(int limit)
    {
        return await _changeRequestsManager.GetPendingChangeRequestObjectsAsync(limit);
    }

    public async Task<IConnectivityChangeRequest[]> GetAllChangeRequestsAsync()
    {
        return await _changeRequestsManager.GetChangeRequestObjectsAsync();
    }

    public async Task<bool> SavePendingProcessingErrorsAsync(ICollection<DataTransferError> transferErrors)
    {
        return await _changeTrackingDomain.SavePendingProcessingErrorsAsync(transferErrors);
    }

    public async Task UpdateChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests)
    {
        await _changeTrackingDomain.UpdateChangeRequestsAsync(changeRequests);
    }

    public async Task DeleteChangeRequestsAsync(ICollection<IConnectivityChangeRequest> changeRequests)
    {
        await _changeTrackingDomain.DeleteChangeRequestsAsync(changeRequests);
    }

    public async Task ParkWaitersAsync(IReadOnlyCollection<Guid> changeRequestGuids, string parentModelName)
    {
        await _changeTrackingDomain.ParkWaitersAsync(changeRequestGuids, parentModelName);
    }

    public async Task<int> ReleaseWaitersAsync(short shopId, string parentModelName)
    {
        return await _changeTrackingDomain.ReleaseWaitersAsync(shopId, parentModelName);
    }

    /// <summary>
    /// Example: pending A (middle, version 7), B (high, version 9) and C (high, version 4); a
    /// high-priority model is pending, so only B and C are compared and C, with the lower version,
    /// wins. If only A and an unprioritized D (version 2) were pending, A would win as the only
    /// middle model, even though D's version is lower.
    /// </summary>
    private ChangeTracking? GetPendingChangeTracking(IEnumerable<ChangeTracking> changeTrackings)
    {
        // Sorting by model name fixes the order, so when versions tie, MinBy (which keeps the
        // first smallest element) returns the model whose name comes first alphabetically.
        var changeTrackingParents = changeTrackings
            .Where(x => x.ProcessingState == ConnectivityProcessingState.Pending)
            .OrderBy(x => x.ModelName)
            .ToList();

        // A single pending model is returned at once, whatever its priority, without reading the
        // priority lists.
        if (changeTrackingParents.Any() && changeTrackingParents.Count == 1)
        {
            return changeTrackingParents.FirstOrDefault();
        }

        // A priority group wins whenever any pending model belongs to it; versions are only
        // compared inside the winning group.
        if (changeTrackingParents.Select(x => x.ModelName).ToList().ContainsAny(_highPrioModels.Value))
        {
            return changeTrackingParents.Where(x => _highPrioModels.Value.Contains(x.ModelName)).MinBy(x => x.CurrentTargetChangeTrackingVersion);
        }

        if (changeTrackingParents.Select(x => x.ModelName).ToList().ContainsAny(_middlePrioModels.Value))
        {
            return changeTrackingParents.Where(x => _middlePrioModels.Value.Contains(x.ModelName)).MinBy(x => x.CurrentTargetChangeTrackingVersion);
        }

        // No pending model is high or middle priority, so the lowest target version among all
        // pending models is used.
        return changeTrackingParents.MinBy(x => x.CurrentTargetChangeTrackingVersion);
    }

    /// <summary>
    /// Collects the class names of synchronized models that have the given priority; a priority
    /// with no models yields an empty list, and that group is then skipped.
    /// </summary>
    private List<string> GetModelListByPriority(ConnectivityModelPriority priority)
    {
        return _configurationData.Value.SynchronizedModels
            .Where(x => x.ModelPriority == priority)
            .Select(x => x.ClassName).ToList();
    }
}
