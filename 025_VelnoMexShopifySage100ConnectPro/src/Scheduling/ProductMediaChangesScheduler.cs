/*
 * Each cycle, by default every 30 seconds, processes the product image update queue through the
 * media context. The batch size is not overridden here, and the queue call is passed neither a
 * batch size nor the cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

public class ProductMediaChangesScheduler : ChangeTrackingSchedulerBase
{
    private readonly IProductMediaContext _productMediaContext;
    
    public ProductMediaChangesScheduler(
        IProductMediaContext productMediaContext,
        ILogger<ProductMediaChangesScheduler> logger,
        SchedulerOptions schedulerOptions) : base(logger, schedulerOptions)
    {
        _productMediaContext = productMediaContext;
    }

    /// <summary>
    /// Default wait time until the next execution, if not configured seperately
    /// </summary>
    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(30);
    
    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        // Exceptions are not caught in this method, so a failure reaches whatever invokes the
        // cycle.
        await _productMediaContext.ProcessImageUpdateQueueAsync();
    }
}
