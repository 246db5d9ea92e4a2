/*
 * Recalculates discounts in batches on a schedule. Each pass hands the base class BatchSize to the
 * discount calculation context, then waits on the SQL Server safe-mode CPU check before returning.
 * The next pass therefore depends on database load as well as on the wait delay.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

public class DiscountUpdateScheduler : ChangeTrackingSchedulerBase
{
	private readonly ISqlServerSafeMode _sqlServerSafeMode;

	private readonly IDiscountCalculationContext _discountCalculationContext;

	protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(20.0);

	/// <summary>
	/// Base default of 200; the pass reads the effective value through base.BatchSize.
	/// </summary>
	protected override int DefaultBatchSize => 200;

	public DiscountUpdateScheduler(ILogger<DiscountUpdateScheduler> logger, ISqlServerSafeMode sqlServerSafeMode, IDiscountCalculationContext discountCalculationContext, SchedulerOptions schedulerOptions)
		: base(logger, schedulerOptions)
	{
		_discountCalculationContext = discountCalculationContext;
		_sqlServerSafeMode = sqlServerSafeMode;
	}

	protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
	{
		await _discountCalculationContext.ProcessDiscountUpdatesAsync(base.BatchSize);
		// Runs after the batch, so a pass ends only once this check returns; 70 and 100 are passed
		// as given.
		await _sqlServerSafeMode.WaitIfCpuUsageOverAsync(70, 100);
	}
}
