/*
 * Runs one change-tracking cycle per call in two steps. It first works through up to 50 pending
 * models, saving each model's pending operations and recording its processing state. It then
 * fetches a batch of pending change requests and synchronizes them with one batch call. When that
 * call returns false or throws, every request in the batch is tagged with this scheduler as its
 * source and handed back for rescheduling as a transfer error. Errors are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Transfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Contracts.Transfer;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

internal class PendingChangesChangeTrackingScheduler : ChangeTrackingSchedulerBase
{
    private readonly IChangeDetectionModule _changeDetectionModule;
    private readonly IChangeRequestTransferHandler _changeRequestTransferHandler;
    private readonly IChangeRequestResponseHandler _changeRequestResponseHandler;

    /// <summary>
    /// Upper bound of how many model-based change trackings are detected in one sweep.
    /// </summary>
    private const int MaxModelsPerCycle = 50;

    public PendingChangesChangeTrackingScheduler(
        IChangeDetectionModule changeDetectionModule,
        ILogger<PendingChangesChangeTrackingScheduler> logger,
        IChangeRequestTransferHandler changeRequestTransferHandler,
        IChangeRequestResponseHandler changeRequestResponseHandler,
        SchedulerOptions schedulerOptions) : base(logger, schedulerOptions)
    {
        _changeRequestTransferHandler = changeRequestTransferHandler;
        _changeRequestResponseHandler = changeRequestResponseHandler;
        _changeDetectionModule = changeDetectionModule;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(10);

    protected override int DefaultBatchSize => 250;

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Detection runs first. If it throws, for example because the Error state update in
            // ProcessChangeTrackingChangesAsync fails, the catch below skips the change-request
            // step for this cycle.
            await DetectPendingModelsAsync(cancellationToken);
            var changeRequests = await _changeDetectionModule.GetPendingChangeRequestsAsync(BatchSize);

            if (!changeRequests.IsNullOrEmpty())
            {
                await ProcessChangeRequestsAsync(changeRequests, cancellationToken);
            }
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, exception.Message);
        }
    }

    /// <summary>
    /// Detects the pending model-based change trackings, at most <see cref="MaxModelsPerCycle"/> per cycle.
    /// </summary>
    private async Task DetectPendingModelsAsync(CancellationToken cancellationToken)
    {
        // Counts handled models, including those that end in Error, so one cycle takes at most
        // MaxModelsPerCycle of them.
        var detected = 0;

        while (detected < MaxModelsPerCycle)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var modelName = await _changeDetectionModule.GetPendingModelNameAsync(cancellationToken);

            // A blank name means no model is pending; it ends detection without the limit warning.
            if (string.IsNullOrWhiteSpace(modelName))
            {
                return;
            }

            await ProcessChangeTrackingChangesAsync(modelName);
            detected++;
        }

        // Reached only after exactly MaxModelsPerCycle models were handled, whether or not any
        // model is still pending.
        Logger.LogWarning("The detection reached its limit of {MaxModelsPerCycle} models in one cycle. The remaining ones are detected in the next cycle.", MaxModelsPerCycle);
    }

    private async Task ProcessChangeTrackingChangesAsync(string modelName)
    {
        try
        {
            // The model is marked InProgress before its operations are saved. A model left in that
            // state had its save started but not concluded.
            await _changeDetectionModule.SetConnectivityProcessingStateAsync(modelName, ConnectivityProcessingState.InProgress);

            if (await _changeDetectionModule.SavePendingOperationsAsync(modelName))
            {
                await _changeDetectionModule.SetConnectivityProcessingStateAsync(modelName, ConnectivityProcessingState.Finished);
            }
            else
            {
                await _changeDetectionModule.SetConnectivityProcessingStateAsync(
                    modelName,
                    ConnectivityProcessingState.Error,
                    "Realtime changes save failed.");
            }
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, exception.Message);
            // If this state update also throws, the exception leaves the method and ends detection
            // for the cycle.
            await _changeDetectionModule.SetConnectivityProcessingStateAsync(modelName, ConnectivityProcessingState.Error, exception.Message);
        }
    }

    private async Task ProcessChangeRequestsAsync(IEnumerable<IConnectivityChangeRequest> changeRequests, CancellationToken cancellationToken)
    {
        // An empty message means the batch succeeded; any non-blank value set below triggers
        // rescheduling in the finally block.
        var message = string.Empty;
        // Materialized once, so the same requests are synchronized, named in the error text and
        // rescheduled.
        var changeRequestList = changeRequests.ToList();

        try
        {
            var result = await _changeRequestTransferHandler.SynchronizeChangeRequests_BatchAsync(changeRequestList, cancellationToken);

            if (!result)
            {
                var failedChangeRequests = changeRequestList.Select(x => x.Guid).ToArray();
                // For requests with Guids a and b, the text reads 'Unable to process changes: a,
                // b'. The whole batch is named because the handler reports its result as a single
                // bool.
                message = $"Unable to process changes: {string.Join(", ", failedChangeRequests)}";
                Logger.LogError(message);
            }
        }
        catch (Exception exception)
        {
            // An exception with a blank message leaves message blank, so that batch is not
            // rescheduled.
            message = exception.Message;
            Logger.LogError(exception, exception.Message);
        }
        finally
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                await RescheduleChargeAsync(changeRequestList, message);
            }
        }
    }

    private async Task RescheduleChargeAsync(List<IConnectivityChangeRequest> changeRequestList, string message)
    {
        try
        {
            // Each request is stamped with the tracking-changes scheduler as its source before the
            // whole list goes to RescheduleFailedAsync.
            changeRequestList.ForEach(x => { x.Source = ChangeRequestSource.TrackingChangesScheduler; });
            await _changeRequestResponseHandler.RescheduleFailedAsync(changeRequestList.ToArray(), Core.Sdk.Const.DataTransfer.ProcessingErrorType.TransferError, message);
        }
        catch (Exception exception)
        {
            // Failures are logged with the request count and swallowed, so they cannot escape the
            // finally block of ProcessChangeRequestsAsync.
            Logger.LogError(exception, "Unable to reschedule the failed charge of {Count} change request(s).", changeRequestList.Count);
        }
    }
}
