/*
 * Each scheduler pass first purges old manual jobs, at most once an hour, and then asks the shared
 * runner to process the next job. The cleanup clock lives only in this instance, so it resets when
 * the scheduler is created.
 */
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

public class ManualJobScheduler : ChangeTrackingSchedulerBase
{
    /// <summary>
    /// The age in days passed to the runner, beyond which jobs are removed.
    /// </summary>
    public const int JobRetentionInDays = 14;
    private readonly ManualJobRunner _runner;
    private DateTime? _lastCleanupAt;

    public ManualJobScheduler(ManualJobRunner runner, ILogger<ManualJobScheduler> logger, SchedulerOptions schedulerOptions) : base(logger, schedulerOptions)
    {
        _runner = runner;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(15);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        await RemoveOutdatedJobsAsync(cancellationToken);
        
        await _runner.ProcessNextAsync(cancellationToken);
    }

    private static readonly TimeSpan CleanupInterval = TimeSpan.FromHours(1);

    private async Task RemoveOutdatedJobsAsync(CancellationToken cancellationToken)
    {
        // The first pass always cleans up; after a cleanup at 10:00, a pass at 10:40 skips, and
        // one at 11:00 runs.
        if (_lastCleanupAt.HasValue && DateTime.Now - _lastCleanupAt.Value < CleanupInterval)
        {
            return;
        }

        // Stamped before the await, so a failed removal is not retried until an hour later.
        _lastCleanupAt = DateTime.Now;
        await _runner.RemoveOutdatedJobsAsync(JobRetentionInDays, cancellationToken);
    }
}
