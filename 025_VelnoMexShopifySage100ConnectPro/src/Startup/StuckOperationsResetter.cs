/*
 * At initialization, walks ResetMap in order and asks the change request context to move every
 * request from each in-flight state to its matching reset state. Each non-zero count is logged as
 * a warning. Cancellation is checked before each pair. A failure for one pair is logged and
 * skipped, so the later pairs still run.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Startup;

/// <summary>
/// Recovers processing states that might have been left behind when the connector was
/// stopped or crashed while a bulk operation was being processed.
/// </summary>
public class StuckOperationsResetter : IRunOnInit
{
    /// <summary>
    /// Each pair maps an in-flight state to the state from which it is picked up again. For
    /// example, BulkPending, set by AsyncChangesScheduler before its status check, becomes
    /// BulkWaiting so the bulk is polled again.
    /// </summary>
    internal static readonly (ConnectivityProcessingState Stuck, ConnectivityProcessingState Reset)[] ResetMap =
    [
        (ConnectivityProcessingState.CHANGES_PREPARING, ConnectivityProcessingState.New),
        (ConnectivityProcessingState.BulkPending, ConnectivityProcessingState.BulkWaiting),
        (ConnectivityProcessingState.ASYNC_RESULT_DOWNLOAD, ConnectivityProcessingState.ASYNC_RESULT_PREPARED),
        (ConnectivityProcessingState.ProductOperationPending, ConnectivityProcessingState.ProductOperationWaiting),
        (ConnectivityProcessingState.InProgress, ConnectivityProcessingState.New)
    ];

    /// <summary>
    /// Resolved on first use inside ResetAsync, not when the resetter is constructed.
    /// </summary>
    private readonly Lazy<IChangeRequestContext> _changeRequestContext;
    private readonly ILogger<StuckOperationsResetter> _logger;

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="changeRequestContext">Provides access to the change requests via the Data-Transfer-Worker.</param>
    /// <param name="logger">The logger instance for output.</param>
    public StuckOperationsResetter(Lazy<IChangeRequestContext> changeRequestContext, ILogger<StuckOperationsResetter> logger)
    {
        _changeRequestContext = changeRequestContext;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task InitAsync(CancellationToken cancellationToken)
    {
        foreach (var (stuckState, resetState) in ResetMap)
        {
            // Checked only between pairs, because no token is passed to ResetStuckOperationsAsync.
            cancellationToken.ThrowIfCancellationRequested();
            await ResetAsync(stuckState, resetState);
        }
    }
    private async Task ResetAsync(ConnectivityProcessingState stuckState, ConnectivityProcessingState resetState)
    {
        try
        {
            var resetCount = await _changeRequestContext.Value.ResetStuckOperationsAsync(stuckState, resetState);
            // A reset that changed nothing is not logged.
            if (resetCount == 0)
                return;

            _logger.LogWarning(
                "{ResetCount} change request(s) were stuck in '{StuckState}' and were reset to '{ResetState}'. This happens when the connector was stopped or crashed mid-transfer.",
                resetCount, stuckState, resetState);
        }
        catch (Exception ex)
        {
            // The exception is swallowed after logging, so InitAsync continues with the next pair.
            _logger.LogError(ex, "Unable to reset the change requests stuck in '{StuckState}'.", stuckState);
        }
    }
}
