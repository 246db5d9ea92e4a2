/*
 * Runs the timed order import across all shops, but only while it holds the OrderImportGate lease.
 * If no lease is obtained within the wait, this run is skipped and nothing is imported. A failure
 * for one shop is logged and does not stop the import for the shops after it.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Jobs;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Scheduling;

internal class OrderScheduler(
    IShopContext shopContext,
    OrderProcessor orderProcessor,
    OrderImportGate gate,
    ILogger<OrderScheduler> logger,
    SchedulerOptions schedulerOptions)
    : ChangeTrackingSchedulerBase(logger, schedulerOptions)
{
    /// <summary>
    /// How long a run waits for the gate before giving up on that run.
    /// </summary>
    private static readonly TimeSpan GateTimeout = TimeSpan.FromMinutes(2);

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromMinutes(10);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var shops = await shopContext.GetShopsAsync();
        if(shops.IsNullOrEmpty())
            return;

        // The using declaration keeps the lease until every shop is processed, so the gate stays
        // held for the whole loop.
        using var lease = await gate.AcquireAsync(GateTimeout, cancellationToken);
        // The code treats a null lease as a manual import still holding the gate.
        if (lease is null)
        {
            logger.LogWarning("Skipping the scheduled order import; a manual import is still running.");
            return;
        }

        foreach (var shop in shops)
        {
            await ImportOrdersAsync(shop.ShopId, cancellationToken);
        }
    }

    /// <summary>
    /// Catches every exception so that one shop's failure only logs and the loop moves on to the
    /// next shop.
    /// </summary>
    private async Task ImportOrdersAsync(short shopId, CancellationToken cancellationToken)
    {
        try
        {
            await orderProcessor.ImportOrdersAsync(shopId, cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            logger.LogError(exception, $"Error importing orders for Shop {shopId}");
        }
    }
}
