/*
 * Each cycle processes up to BatchSize pending price updates and then calls the SQL Server
 * CPU-usage wait. By default, a batch is 200 and a cycle runs every 20 seconds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

public class PriceUpdateScheduler : ChangeTrackingSchedulerBase
{
    private readonly ISqlServerSafeMode _sqlServerSafeMode;
    private readonly IPriceCalculationContext _priceCalculationContext;
    
    public PriceUpdateScheduler(
        ILogger<PriceUpdateScheduler> logger,
        ISqlServerSafeMode sqlServerSafeMode,
        IPriceCalculationContext priceCalculationContext,
        SchedulerOptions schedulerOptions) : base(logger, schedulerOptions)
    {
        _priceCalculationContext = priceCalculationContext;
        _sqlServerSafeMode = sqlServerSafeMode;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(20);
    
    protected override int DefaultBatchSize => 200;
    
    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        await _priceCalculationContext.ProcessPriceUpdatesAsync(BatchSize);
        // Because the wait runs after the batch, any delay it adds falls between batches.
        // Exceptions from either call are not caught in this method.
        await _sqlServerSafeMode.WaitIfCpuUsageOverAsync(70, 100);
    }
}
