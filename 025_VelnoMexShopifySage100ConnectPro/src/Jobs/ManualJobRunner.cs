/*
 * Takes pending manual jobs from a queue one at a time, runs each through the first registered
 * handler whose job kinds match the job's kind case-insensitively, and writes the outcome back to
 * the queue. ProcessNextAsync handles one job as claim, execute, complete. ExecuteAsync turns a
 * missing handler or a handler exception into a failure result, so a claimed job still reaches
 * CompleteAsync when its handler throws. RemoveOutdatedJobsAsync is a separate housekeeping call
 * that logs and swallows its own errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Jobs;

/// <summary>
/// Claims manual jobs from the queue and hands each one over to the handler registered for its
/// kind.
/// </summary>
public sealed class ManualJobRunner
{
    private readonly IManualJobQueueContext _jobQueue;
    private readonly IManualJobHandler[] _handlers;
    private readonly ILogger<ManualJobRunner> _logger;

    public ManualJobRunner(
        IManualJobQueueContext jobQueue,
        IEnumerable<IManualJobHandler> handlers,
        ILogger<ManualJobRunner> logger)
    {
        _jobQueue = jobQueue;
        // Copied to an array once, so handler order is fixed at construction. When several
        // handlers list the same kind, that order decides which one wins.
        _handlers = handlers.ToArray();
        _logger = logger;
    }

    /// <summary>
    /// Claims and executes one pending job. Does nothing when the queue has no pending job left.
    /// </summary>
    public async Task ProcessNextAsync(CancellationToken cancellationToken)
    {
        // A null job means nothing is pending. Errors from claiming or completing are not caught
        // here and reach the caller; only handler execution is guarded.
        var job = await _jobQueue.ClaimNextAsync(cancellationToken);

        if (job is null)
        {
            return;
        }

        var result = await ExecuteAsync(job, cancellationToken);
        await _jobQueue.CompleteAsync(job.JobUId, result, cancellationToken);
    }

    /// <summary>
    /// Deletes manual jobs that were requested more than <paramref name="retentionInDays"/> days
    /// ago.
    /// </summary>
    public async Task RemoveOutdatedJobsAsync(int retentionInDays, CancellationToken cancellationToken)
    {
        try
        {
            var removedCount = await _jobQueue.DeleteOutdatedAsync(retentionInDays, cancellationToken);

            if (removedCount > 0)
            {
                _logger.LogInformation("Removed {RemovedCount} manual job(s) requested more than {RetentionInDays} days ago.", removedCount, retentionInDays);
            }
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Unable to remove outdated manual jobs.");
        }
    }

    private async Task<ManualJobExecutionResult> ExecuteAsync(ManualJobRow job, CancellationToken cancellationToken)
    {
        var handler = _handlers.FirstOrDefault(candidate =>
            candidate.JobKinds.Any(kind => kind.Equals(job.JobKind, StringComparison.OrdinalIgnoreCase)));

        if (handler is null)
        {
            _logger.LogError("No handler is registered for manual job kind '{JobKind}' (job {JobUId}).", job.JobKind, job.JobUId);
            return ManualJobExecutionResult.Failure("Für diese Aktion ist kein Handler registriert. Das zuständige Modul bzw. die Extension fehlt.");
        }

        try
        {
            // The catch also takes OperationCanceledException, so a handler cancelled through the
            // token yields a failure result like any other exception.
            return await handler.ExecuteAsync(job, cancellationToken);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Manual job {JobUId} ('{JobKind}') failed.", job.JobUId, job.JobKind);
            return ManualJobExecutionResult.Failure($"Die Ausführung ist fehlgeschlagen: {exception.Message}");
        }
    }
}
