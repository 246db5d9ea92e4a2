/*
 * Each run loads the change requests in CustomBatchWating state and groups them by shop and batch
 * id. It marks each group CustomBatchPending and asks the data transfer module for the status of
 * that group's file ids. Requests whose file succeeded are completed, one call per model name and
 * operation, each with its own model key mapping. Requests whose file failed, or that have no file
 * id, are rescheduled as Shopify errors. The rest go back to CustomBatchWating for a later run. An
 * exception sets every request of that group to ProcessingError, and the loop moves on to the next
 * group.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Helpers;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

/// <summary>
/// Polls the image files that were handed to Shopify in a custom batch. A file Shopify has processed
/// completes its change request with the file id as mapping, a failed file is retried, and a file that is
/// still being processed keeps waiting.
/// </summary>
internal class ImageFileChangesScheduler(
    ILogger<ImageFileChangesScheduler> logger,
    IChangeDetectionModule changeDetectionModule,
    IDataTransferModule dataTransferModule,
    IChangeRequestResponseHandler changeRequestResponseHandler,
    SchedulerOptions schedulerOptions) : ChangeTrackingSchedulerBase(logger, schedulerOptions)
{
    /// <summary>
    /// Delay between runs that the base scheduler uses when no other wait applies.
    /// </summary>
    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(30);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var changeRequests = await changeDetectionModule.GetPendingAsyncOperationsAsync(ConnectivityProcessingState.CustomBatchWating, cancellationToken);
        if (changeRequests.IsNullOrEmpty())
        {
            return;
        }

        // One group per shop and batch means one status call per batch, and an exception affects
        // only that batch's requests.
        foreach (var batch in changeRequests.GroupBy(x => (x.ShopId, x.BatchUId)))
        {
            var batchRequests = batch.ToArray();
            try
            {
                // Marked pending before the status call. If anything below throws, the catch
                // overwrites this state with ProcessingError.
                await SetProcessingStateAsync(ConnectivityProcessingState.CustomBatchPending, batchRequests);
                await ProcessBatchAsync(batch.Key.ShopId, batchRequests, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to process the file batch '{BatchUId}' of shop {ShopId}.", batch.Key.BatchUId, batch.Key.ShopId);
                await SetProcessingStateAsync(ConnectivityProcessingState.ProcessingError, batchRequests);
            }
        }
    }

    private async Task ProcessBatchAsync(short shopId, IConnectivityChangeRequest[] changeRequests, CancellationToken cancellationToken)
    {
        // Blank ids are dropped and duplicates merged, so several requests sharing one file cause
        // a single lookup.
        var fileIds = changeRequests
            .Select(x => x.ShopifyId)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x!)
            .Distinct()
            .ToArray();

        var status = await dataTransferModule.GetBatchProcessStatusAsync(fileIds, shopId, cancellationToken);
        var succeededFileIds = (status.SucceededFiles ?? []).Select(x => x.FileId).ToHashSet();
        var failedFiles = (status.FailedFiles ?? []).ToLookup(x => x.FileId);

        // A null SucceededFiles or FailedFiles list is read as empty, so its requests fall through
        // to waiting.
        var succeeded = changeRequests.Where(x => x.ShopifyId != null && succeededFileIds.Contains(x.ShopifyId)).ToArray();
        foreach (var group in succeeded.GroupBy(x => (x.ModelName, x.OperationType)))
        {
            var requests = group.ToArray();
            await changeRequestResponseHandler.ProcessTransferResultAsync(
                group.Key.OperationType,
                group.Key.ModelName,
                requests,
                TransferResult.Success(requests.Select(x => x.CreateModelKeyMapping()).ToArray()));
        }

        // A request without a ShopifyId can never match a succeeded file, so it is treated as
        // failed here rather than waiting on every run.
        var failed = changeRequests.Where(x => string.IsNullOrWhiteSpace(x.ShopifyId) || failedFiles.Contains(x.ShopifyId)).ToArray();
        if (failed.Length > 0)
        {
            // Messages come only from failed files; a request without an id adds none. Repeated
            // messages are merged before joining.
            var messages = failed
                .SelectMany(x => x.ShopifyId == null ? [] : failedFiles[x.ShopifyId].SelectMany(f => f.ErrorMessages ?? []))
                .Distinct();
            await changeRequestResponseHandler.RescheduleFailedAsync(failed, ProcessingErrorType.ShopifyError,
                $"Shopify could not process the file(s): {string.Join("; ", messages)}");
        }

        // Whatever was neither completed nor rescheduled counts as still processing and goes back
        // to the waiting state.
        var waiting = changeRequests.Except(succeeded).Except(failed).ToArray();
        if (waiting.Length > 0)
        {
            await SetProcessingStateAsync(ConnectivityProcessingState.CustomBatchWating, waiting);
        }
    }

    private async Task SetProcessingStateAsync(ConnectivityProcessingState processingState, IConnectivityChangeRequest[] changeRequests)
    {
        foreach (var changeRequest in changeRequests)
        {
            changeRequest.ProcessingState = processingState;
        }

        // The state is set on each request in memory first, then all requests are persisted in one
        // call.
        await changeDetectionModule.UpdateChangeRequestsAsync(changeRequests);
    }
}
