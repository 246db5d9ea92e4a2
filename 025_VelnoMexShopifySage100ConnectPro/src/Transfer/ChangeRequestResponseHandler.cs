/*
 * Takes the outcome of transferring a chunk of change requests and updates, reschedules or deletes
 * those requests to match it. ProcessTransferResultAsync dispatches on the concrete result type. A
 * success stores the key mappings, creates child objects, releases waiting requests and deletes
 * the chunk. Bulk, batch and product-operation results record their pending operation against the
 * requests. Transfer keys are read as indexes into the changeRequests array, so the array must
 * keep the order in which objects were sent. Skipped or failed requests go through
 * RescheduleFailedAsync, which counts an attempt and either schedules a backoff or moves the
 * request to the dead letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;
using static VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.TransferResult;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Provider;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Transfer;

internal class ChangeRequestResponseHandler : IChangeRequestResponseHandler
{
    private readonly ILogger<ChangeRequestResponseHandler> _logger;
    private readonly IObjectCreationModule _objectCreationModule;
    private readonly IChangeDetectionModule _changeDetectionModule;
    /// <summary>
    /// Used only to bulk-insert the processing errors carried by an ErrorTransferResult.
    /// </summary>
    private readonly IProcessingErrorContext _processingErrorContext;
    private readonly IAdditionalModelKeyMappingProvider _additionalModelKeyMappingProvider;

    // Quiet pause before the change requests of a still running bulk operation are picked up again.
    private static readonly TimeSpan PostponedBulkRetryDelay = TimeSpan.FromSeconds(30);

    public ChangeRequestResponseHandler(
        ILogger<ChangeRequestResponseHandler> logger,
        IObjectCreationModule objectCreationModule,
        IChangeDetectionModule changeDetectionModule,
        IProcessingErrorContext processingErrorContext,
        IAdditionalModelKeyMappingProvider additionalModelKeyMappingProvider)
    {
        _additionalModelKeyMappingProvider = additionalModelKeyMappingProvider;
        _processingErrorContext = processingErrorContext;
        _changeDetectionModule = changeDetectionModule;
        _objectCreationModule = objectCreationModule;
        _logger = logger;
    }

    /// <summary>
    /// Each result type has its own handler, and the returned bool is that handler's result. A null
    /// transferResult matches no type pattern and falls to the default branch, where the GetType
    /// call throws.
    /// </summary>
    public async Task<bool> ProcessTransferResultAsync(CrudOperationType operationType, string modelName, IConnectivityChangeRequest[] changeRequests, VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer.ITransferResult transferResult)
    {
        switch (transferResult)
        {
            case ErrorTransferResult errorResult:
                return await ProcessTransferErrorAsync(errorResult, changeRequests);

            case SuccessTransferResult successResult:
                return await ProcessTransferSuccessAsync(successResult, modelName, operationType, changeRequests);

            case BulkProcessingTransferResult bulkProcessingTransferResult:
                return await ProcessBulkTransferAsync(bulkProcessingTransferResult, changeRequests, operationType);

            case BatchTransferResult batchTransferResult:
                return await ProcessBatchTransferAsync(batchTransferResult, changeRequests, operationType);

            case ProductOperationTransferResult productOperationTransferResult:
                return await ProcessProductOperationTransferAsync(productOperationTransferResult, changeRequests, operationType);

            case PartiallySucceededTransferResult partiallySucceededResult:
                return await ProcessPartiallySucceededTransferAsync(partiallySucceededResult, modelName, operationType, changeRequests);

            case BulkPostponedTransferResult:
                return await ProcessPostponedBulkTransferAsync(changeRequests);

            default:
                throw new InvalidOperationException($"Unable to process unknown result: '{transferResult.GetType().FullName}'!");
        }
    }

    private async Task<bool> ProcessTransferSuccessAsync(SuccessTransferResult successResult, string modelName, CrudOperationType operationType, IConnectivityChangeRequest[] changeRequests)
    {
        // The list is a copy, so additional mappings can be appended without changing the result
        // object. When ModelKeyMappings is null, the null-conditional leaves modelKeyMappings
        // null, and IsNullOrEmpty covers that case.
        var modelKeyMappings = successResult.ModelKeyMappings?.ToList();
        if (modelKeyMappings.IsNullOrEmpty())
        {
            // Some changes do not require a model key mapping to be stored (e.g. item images).
            // Delete the change request.
            await _changeDetectionModule.DeleteChangeRequestsAsync(changeRequests);
            return true;
        }

        // The provider is asked with Upsert whenever the operation was Update; all other operation
        // types pass through unchanged. It receives the result's original mappings, not the list
        // being extended here.
        var additionalMappings = await _additionalModelKeyMappingProvider.ProvideAdditionalModelKeyMappingsAsync(
            modelName,
            operationType == CrudOperationType.Update ? CrudOperationType.Upsert : operationType,
            successResult.ModelKeyMappings);
        if (!additionalMappings.IsNullOrEmpty()) modelKeyMappings.AddRange(additionalMappings);

        // Each mapping, the additional ones included, is written in one call, which returns a
        // per-mapping result carrying Success, ModelName and ErpPrimaryKey.
        var updateResults = await _objectCreationModule.UpdatePrimaryKeyMappingsAsync(modelKeyMappings);
        var succeededUpdateResults = updateResults
            .Where(x => x.Success)
            .ToHashSet();

        // Only mappings confirmed by a successful update are handed on, matched by model name
        // (ignoring case) and ERP key. Example: mappings Item/A and Item/B, with only Item/A
        // updated successfully, gives successfulMappings = [Item/A].
        var successfulMappings = modelKeyMappings
            .Where(x => succeededUpdateResults.Any(y =>
                x.ModelName.Equals(y.ModelName, StringComparison.OrdinalIgnoreCase) &&
                x.ErpPrimaryKey.Equals(y.ErpPrimaryKey)))
            .ToArray();

        // On failure every request in the chunk is marked CreateChildrenError and saved, and false
        // is returned. The key mappings already written stay, and waiters are neither released nor
        // are the requests deleted.
        if (!await _changeDetectionModule.CreateChildrenAsync(modelName, operationType, successfulMappings))
        {
            // Failed to generate dependent objects, retry.
            changeRequests.ForEach(x => x.ProcessingState = ConnectivityProcessingState.CreateChildrenError);
            await _changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);

            return false;
        }

        // This object has now been sent: objects that waited for it (e.g. items waiting
        // for their images) can take off.
        await ReleaseWaitersForParentAsync(changeRequests, modelName);

        // Deletion is the last step, so an exception thrown by an earlier step leaves the change
        // requests in the store.
        if (modelKeyMappings.Any())
        {
            // Delete the change request, as we don't require it anymore.
            await _changeDetectionModule.DeleteChangeRequestsAsync(changeRequests);
        }

        return true;
    }

    private async Task<bool> ProcessPartiallySucceededTransferAsync(PartiallySucceededTransferResult result, string modelName, CrudOperationType operationType, IConnectivityChangeRequest[] changeRequests)
    {
        // An object that could not be handed over - typically an image whose
        // content could not be read from the source - only fails that single object: the
        // rest of the hand-over is committed and the object goes through the retry policy
        // (and the dead letter once the attempts are exhausted).
        var skippedRequests = SelectByTransferKey(result.Skipped, changeRequests);
        // A request whose key appears in both lists counts only as skipped. Example: Transferred
        // keys {0,1,2} and Skipped {1} give skipped = [r1] and transferred = [r0, r2], and the
        // warning reports 1 of 3.
        var skippedGuids = skippedRequests.Select(x => x.Guid).ToHashSet();
        var transferred = SelectByTransferKey(result.Transferred, changeRequests)
            .Where(x => !skippedGuids.Contains(x.Guid))
            .ToArray();

        if (skippedRequests.Length > 0)
        {
            _logger.LogWarning(
                "({ModelName} - {OperationType}) {SkippedCount} of {TotalCount} change request(s) were skipped because their content was not accessible; they go through the retry policy and land in the dead letter once the attempts are exhausted.",
                modelName,
                operationType,
                skippedRequests.Length,
                skippedRequests.Length + transferred.Length);

            await RescheduleFailedAsync(skippedRequests, ProcessingErrorType.SourceTransferObjectError, "The image content was not accessible at the time of the run.");
        }

        // When nothing was transferred, only the rescheduling above happens and true is returned;
        // no key mapping is stored.
        if (transferred.Length == 0) return true;

        // The success path is reused with all of the result's key mappings, while only the
        // transferred requests are deleted, marked or used to release waiters.
        return await ProcessTransferSuccessAsync(
            SuccessTransferResult.Success(result.ModelKeyMappings),
            modelName,
            operationType,
            transferred);
    }

    /// <summary>
    /// Resolves the transfer keys of a transfer result back to the change requests they belong to.
    /// The transfer keys relate to positions of the requests sent to the destination, so keys that
    /// do not match any request are ignored.
    /// </summary>
    private static IConnectivityChangeRequest[] SelectByTransferKey(SortedList<int, IShopifyTransferObject> transferObjects, IConnectivityChangeRequest[] changeRequests)
    {
        // Keys outside the array bounds are dropped without logging, unlike in
        // PairWithChangeRequests. DistinctBy keeps one request per Guid when different positions
        // hold the same request.
        return transferObjects.Keys
            .Where(key => key >= 0 && key < changeRequests.Length)
            .Select(key => changeRequests[key])
            .DistinctBy(x => x.Guid)
            .ToArray();
    }

    /// <summary>
    /// Releases the change requests that were waiting for the given model, so that they can be
    /// processed. Called once per shop, as the requests in one chunk may belong to different shops.
    /// </summary>
    private async Task ReleaseWaitersForParentAsync(IConnectivityChangeRequest[] changeRequests, string parentModelName)
    {
        // ReleaseWaitersAsync is keyed by shop, so it is called once for each distinct ShopId in
        // the chunk; the log line appears only when at least one request was released.
        foreach (var shopId in changeRequests.Select(x => x.ShopId).Distinct())
        {
            var releasedCount = await _changeDetectionModule.ReleaseWaitersAsync(shopId, parentModelName);
            if (releasedCount > 0)
            {
                _logger.LogInformation(
                    "Released {ReleasedCount} change request(s) waiting for '{ParentModel}' in shop {ShopId}.",
                    releasedCount,
                    parentModelName,
                    shopId);
            }
        }
    }

    private async Task<bool> ProcessBulkTransferAsync(BulkProcessingTransferResult bulkProcessingResult, IConnectivityChangeRequest[] changeRequests, CrudOperationType operationType)
    {
        // Nothing is rescheduled here; the requests that can be paired are attached to the bulk
        // operation Id, and the module's answer is returned as is.
        var transferObjects = PairWithChangeRequests(bulkProcessingResult.TransferObjects, changeRequests, _logger);
        return await _changeDetectionModule.SetBulkOperationAsync(bulkProcessingResult.Id, operationType, transferObjects);
    }

    private async Task<bool> ProcessBatchTransferAsync(BatchTransferResult batchTransferResult, IConnectivityChangeRequest[] changeRequests, CrudOperationType operationType)
    {
        var transferObjects = PairWithChangeRequests(batchTransferResult.TransferObjects, changeRequests, _logger);
        // The batch id and the returned Shopify ids are recorded together with the paired
        // requests.
        var isMarked = await _changeDetectionModule.SetBatchOperationAsync(
            batchTransferResult.BatchProcessingId,
            operationType,
            transferObjects,
            batchTransferResult.ShopifyIds);

        // Skipped objects are rescheduled whether or not the marking succeeded, and the marking
        // result is returned afterwards.
        await RescheduleSkippedAsync(batchTransferResult, changeRequests);

        return isMarked;
    }

    private async Task<bool> ProcessProductOperationTransferAsync(ProductOperationTransferResult productOperationResult, IConnectivityChangeRequest[] changeRequests, CrudOperationType operationType)
    {
        var transferObjects = PairWithChangeRequests(productOperationResult.TransferObjects, changeRequests, _logger);
        // The operation ids are recorded against the paired requests, as in the batch case but
        // without a processing id.
        var isMarked = await _changeDetectionModule.SetProductOperationAsync(operationType, transferObjects, productOperationResult.OperationIds);

        // Objects whose product operation never started are retried under the General error type,
        // unlike skipped batch objects.
        var skippedRequests = PairWithChangeRequests(productOperationResult.Skipped, changeRequests, _logger).Values.ToArray();
        if (skippedRequests.Length > 0)
        {
            await RescheduleFailedAsync(skippedRequests, ProcessingErrorType.General, "The product operation could not be started.");
        }

        return isMarked;
    }

    /// <summary>
    /// Change requests that could not be handed over to the batch and were skipped instead
    /// (e.g. product images whose content could not be read from the source) are rescheduled,
    /// so that the whole chunk does not fail because of them.
    /// </summary>
    private async Task RescheduleSkippedAsync(BatchTransferResult batchTransferResult, IConnectivityChangeRequest[] changeRequests)
    {
        // The early exit avoids building an empty pairing when nothing was skipped.
        if (batchTransferResult.Skipped.Count == 0) return;

        var skippedRequests = PairWithChangeRequests(batchTransferResult.Skipped, changeRequests, _logger).Values.ToArray();
        // Still empty when every skipped key was out of range; PairWithChangeRequests has already
        // logged those keys.
        if (skippedRequests.Length == 0) return;

        _logger.LogWarning(
            "{Count} object(s) of the batch could not be handed over and are retried.",
            skippedRequests.Length);

        await RescheduleFailedAsync(skippedRequests, ProcessingErrorType.SourceContentNotAvailable, "The content could not be obtained from the source, so the object was not part of the batch.");
    }

    /// <summary>
    /// Pairs transfer objects with their originating change requests via the transfer object keys.
    /// Entries with an unresolvable key are skipped and logged.
    /// </summary>
    internal static SortedList<int, IConnectivityChangeRequest> PairWithChangeRequests(SortedList<int, IShopifyTransferObject> transferObjects, IConnectivityChangeRequest[] changeRequests, ILogger logger)
    {
        // The output keeps the transfer object keys, so a caller can match a transfer object and
        // its change request through the same key. Duplicate keys cannot reach Add, because the
        // input is also a SortedList.
        var pairedChangeRequests = new SortedList<int, IConnectivityChangeRequest>();

        foreach (var key in transferObjects.Keys)
        {
            // Example: with 3 change requests, keys 0 to 2 are paired, while keys -1 and 3 are
            // logged and left out.
            if (key < 0 || key >= changeRequests.Length)
            {
                logger.LogError(
                    "Transfer object {TransferObjectKey} has no change request ({ChangeRequestCount} available) - the transferred objects and the change requests are out of sync.",
                    key,
                    changeRequests.Length);

                continue;
            }

            pairedChangeRequests.Add(key, changeRequests[key]);
        }

        return pairedChangeRequests;
    }

    private async Task<bool> ProcessPostponedBulkTransferAsync(IConnectivityChangeRequest[] changeRequests)
    {
        // The bulk operation is still running - the requests return to the pending pool after a
        // quiet pause, so the monitoring is not hammered with checks every few seconds meanwhile.
        var dueTime = DateTime.Now + PostponedBulkRetryDelay;
        changeRequests.ForEach(x =>
        {
            x.ProcessingState = ConnectivityProcessingState.New;
            x.NextAttemptAt = dueTime;
        });
        await _changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);

        return true;
    }

    private async Task<bool> ProcessTransferErrorAsync(ErrorTransferResult errorResult, IConnectivityChangeRequest[] changeRequests)
    {
        // Detailed processing errors are stored in place of a retry; only an error without them
        // goes through the retry policy. That path always returns true.
        if (!errorResult.ProcessingErrors.IsNullOrEmpty())
        {
            return await CreateProcessingErrorsAsync(errorResult.ProcessingErrors, changeRequests);
        }

        await RescheduleFailedAsync(changeRequests, errorResult.ErrorType, errorResult.Message);

        return true;
    }

    /// <summary>
    /// Each request is handled once per Guid even if it appears several times. Requests that are
    /// retried are saved in one update call, while dead-lettered ones are first recorded one by one
    /// through SaveErrorAsync and then deleted together.
    /// </summary>
    public async Task RescheduleFailedAsync(IConnectivityChangeRequest[] changeRequests, ProcessingErrorType errorType, string message)
    {
        // Null or empty input does nothing, so callers may pass skipped lists without checking
        // them first.
        if (changeRequests.IsNullOrEmpty()) return;

        var toRetry = new List<IConnectivityChangeRequest>();
        var toDeadLetter = new List<IConnectivityChangeRequest>();

        foreach (var changeRequest in changeRequests.DistinctBy(x => x.Guid))
        {
            // A null Retries counts as 0, so the first failure sets it to 1. The count is raised
            // even for a request that is then dead-lettered.
            changeRequest.Retries = (changeRequest.Retries ?? 0) + 1;

            if (RetryPolicy.IsExhausted(changeRequest.Retries))
            {
                // Out of attempts: park the change request in the dead letter (visible for
                // repair) instead of retrying it forever.
                await _objectCreationModule.SaveErrorAsync(
                    changeRequest.ShopId,
                    changeRequest.ModelName,
                    changeRequest.PrimaryKey,
                    errorType,
                    changeRequest.OperationType,
                    $"{message} (dead-lettered after 5 attempts)");

                toDeadLetter.Add(changeRequest);
            }
            else
            {
                changeRequest.ProcessingState = ConnectivityProcessingState.New;
                // Retries was set just above, so Value is never null here. The request returns to
                // New and becomes due after the backoff RetryPolicy computes for this attempt
                // number.
                changeRequest.NextAttemptAt = DateTime.Now + RetryPolicy.ComputeBackoff(changeRequest.Retries.Value);

                toRetry.Add(changeRequest);
            }
        }

        if (toRetry.Any())
        {
            await _changeDetectionModule.UpdateChangeRequestsAsync(toRetry);
        }

        if (toDeadLetter.Any())
        {
            await _changeDetectionModule.DeleteChangeRequestsAsync(toDeadLetter);
        }
    }

    private async Task<bool> CreateProcessingErrorsAsync(IProcessingError[] processingErrors, IConnectivityChangeRequest[] changeRequests)
    {
        if (processingErrors.IsNullOrEmpty())
        {
            return true;
        }

        // When the errors are stored, every request in the chunk is deleted, not only those named
        // by an error.
        if (await _processingErrorContext.InsertBulkAsync(processingErrors))
        {
            LogProcessingErrors(processingErrors);

            await _changeDetectionModule.DeleteChangeRequestsAsync(changeRequests);

            return true;
        }

        // When storing the errors fails, only requests whose BulkOrder equals a BulkOrderId of one
        // of the errors are marked TransferNotPossible, and false is returned. If none match,
        // nothing is changed and true is returned.
        var lineNumbers = processingErrors
            .Select(x => x.BulkOrderId)
            .ToHashSet();

        var retryChangeRequests = changeRequests
            .Where(x => lineNumbers.Contains(x.BulkOrder))
            .ToArray();
        if (retryChangeRequests.IsNullOrEmpty())
        {
            return true;
        }

        retryChangeRequests.ForEach(x => x.ProcessingState = ConnectivityProcessingState.TransferNotPossible);

        await _changeDetectionModule.UpdateChangeRequestsAsync(retryChangeRequests);

        return false;
    }

    private void LogProcessingErrors(IProcessingError[] processingErrors)
    {
        var errors = processingErrors
            .Select(error => $"{error.ModelName}: {error.ErpPrimaryKey}: {error.Message}")
            .ToArray();

        // All errors are joined with CRLF into a single error log entry, one line per error in the
        // form model: ERP key: message.
        var errorString = string.Join("\r\n", errors);

        _logger.LogError(errorString);
    }
}
