/*
 * Each sweep loads every change request in the WaitingForParent state and asks the object-creation
 * module whether its objects can now be provisioned. Ready requests go back to New with their
 * retry count cleared, and Empty ones are deleted. NotReady ones, like those whose evaluation
 * threw, have their wait counter raised until MaxWaitCycles, after which an error is saved and
 * they are deleted. Decisions are collected in two lists and written after the loop by one update
 * call, then one delete call, so a sweep that stops midway writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

/// <summary>
/// Sweeps the change requests that wait for a parent
/// and re-evaluates them until the parent arrives, is excluded, or the waiting
/// has timed out.
/// </summary>
internal class WaitingForParentScheduler : ChangeTrackingSchedulerBase
{
    /// <summary>
    /// Sweeps a waiting change request may take part in before it is dead-lettered.
    /// With the default five-minute interval that is five hours.
    /// </summary>
    private const int MaxWaitCycles = 60;

    private readonly IChangeDetectionModule _changeDetectionModule;
    private readonly IObjectCreationModule _objectCreationModule;

    public WaitingForParentScheduler(
        IChangeDetectionModule changeDetectionModule,
        IObjectCreationModule objectCreationModule,
        ILogger<WaitingForParentScheduler> logger,
        SchedulerOptions schedulerOptions) : base(logger, schedulerOptions)
    {
        _changeDetectionModule = changeDetectionModule;
        _objectCreationModule = objectCreationModule;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromMinutes(5);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var waitingChangeRequests = await _changeDetectionModule.GetPendingAsyncOperationsAsync(
            ConnectivityProcessingState.WaitingForParent,
            cancellationToken);

        if (waitingChangeRequests.IsNullOrEmpty())
        {
            return;
        }

        var toUpdate = new List<IConnectivityChangeRequest>();
        var toDelete = new List<IConnectivityChangeRequest>();

        foreach (var changeRequest in waitingChangeRequests)
        {
            // Throwing here skips the bulk writes below. Requests already evaluated in this sweep
            // keep their stored state and are evaluated again next time.
            cancellationToken.ThrowIfCancellationRequested();

            await EvaluateWaiterAsync(changeRequest, toUpdate, toDelete);
        }

        if (toUpdate.Any())
        {
            await _changeDetectionModule.UpdateChangeRequestsAsync(toUpdate);
        }

        if (toDelete.Any())
        {
            await _changeDetectionModule.DeleteChangeRequestsAsync(toDelete);
        }
    }

    private async Task EvaluateWaiterAsync(IConnectivityChangeRequest changeRequest, List<IConnectivityChangeRequest> toUpdate, List<IConnectivityChangeRequest> toDelete)
    {
        ModelProvisionResult provisionResult;

        try
        {
            provisionResult = await _objectCreationModule.GetConnectivityObjectsAsync(changeRequest);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Re-evaluating the parked change request '{Guid}' ({ModelName}) failed.", changeRequest.Guid, changeRequest.ModelName);
            // A failed evaluation counts as a missed sweep, so a request whose evaluation keeps
            // throwing is also dead-lettered in the end.
            await HandleStillWaitingAsync(changeRequest, toUpdate, toDelete);
            return;
        }

        // A status matched by no case leaves the request out of both lists, so it stays stored
        // unchanged.
        switch (provisionResult.Status)
        {
            case ModelProvisionStatus.Ready:
                changeRequest.ProcessingState = ConnectivityProcessingState.New;
                // Retries serves as the wait counter while the request is parked. It is reset so
                // the count from waiting does not carry over once the request is New again.
                changeRequest.Retries = 0;
                toUpdate.Add(changeRequest);
                break;

            case ModelProvisionStatus.Empty:
                // An Empty result drops the request without saving an error, unlike the timeout
                // path below.
                toDelete.Add(changeRequest);
                break;

            case ModelProvisionStatus.NotReady:
                await HandleStillWaitingAsync(changeRequest, toUpdate, toDelete);
                break;
        }
    }

    /// <summary>
    /// Counts the sweep a still-waiting change request missed and either requeues it or
    /// gives up on it once the timeout is reached.
    /// </summary>
    private async Task HandleStillWaitingAsync(IConnectivityChangeRequest changeRequest, List<IConnectivityChangeRequest> toUpdate, List<IConnectivityChangeRequest> toDelete)
    {
        // Retries holds the sweeps missed so far, and null counts as zero. Retries 0 gives wait
        // cycle 1, which is stored. Retries 59 gives 60, which is not below MaxWaitCycles, so the
        // 60th missed sweep dead-letters the request.
        var waitCycle = (changeRequest.Retries ?? 0) + 1;

        if (waitCycle < MaxWaitCycles)
        {
            changeRequest.Retries = waitCycle;
            changeRequest.ProcessingState = ConnectivityProcessingState.WaitingForParent;
            toUpdate.Add(changeRequest);
            return;
        }

        var message = $"The parent this change request waits for did not arrive after {MaxWaitCycles} sweeps.";
        
        Logger.LogError(
            "Dead-lettering change request '{Guid}' ({ModelName}): {Message}",
            changeRequest.Guid,
            changeRequest.ModelName,
            message);

        // The error is saved before the request is queued for deletion. If saving throws, the
        // exception leaves InternalProcessAsync and none of this sweep's updates or deletes are
        // written.
        await _objectCreationModule.SaveErrorAsync(
            changeRequest.ShopId,
            changeRequest.ModelName,
            changeRequest.PrimaryKey,
            ProcessingErrorType.TransferError,
            changeRequest.OperationType,
            message);
        
        toDelete.Add(changeRequest);
    }
}
