/*
 * Connects change detection to the shared change-tracking scheduler. On each pass the base loop
 * runs, it asks the change-detection module to schedule any pending changes and passes on the
 * cancellation token.
 */
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

internal class DatabaseChangeTrackingScheduler : ChangeTrackingSchedulerBase
{
	private readonly IChangeDetectionModule _changeDetectionModule;

	protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(60.0);

	public DatabaseChangeTrackingScheduler(IChangeDetectionModule changeDetectionModule, ILogger<DatabaseChangeTrackingScheduler> logger, SchedulerOptions schedulerOptions)
		: base(logger, schedulerOptions)
	{
		_changeDetectionModule = changeDetectionModule;
	}

	/// <summary>
	/// Does no work of its own; the result of the pass depends entirely on the module call.
	/// </summary>
	protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
	{
		await _changeDetectionModule.SchedulePendingChangesAsync(cancellationToken);
	}
}
