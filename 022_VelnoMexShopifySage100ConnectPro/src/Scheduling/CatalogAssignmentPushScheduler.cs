/*
 * Runs a periodic pass, every 15 minutes by default, that pushes catalog assignments for each shop
 * returned by the shop context, one shop at a time and in order. A throttle exception ends the
 * whole cycle. Other failures are logged and the loop continues with the next shop.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Scheduling;

/// <summary>
/// Periodically retries pushing the sml product assignments per shop.
/// </summary>
internal class CatalogAssignmentPushScheduler : ChangeTrackingSchedulerBase
{
    private readonly IShopContext _shopContext;
    private readonly CatalogAssignmentProcessor _processor;
    private readonly ILogger<CatalogAssignmentPushScheduler> _logger;

    public CatalogAssignmentPushScheduler(
        IShopContext shopContext,
        CatalogAssignmentProcessor processor,
        ILogger<CatalogAssignmentPushScheduler> logger,
        SchedulerOptions schedulerOptions)
        : base(logger, schedulerOptions)
    {
        _shopContext = shopContext;
        _processor = processor;
        _logger = logger;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromMinutes(15);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var shops = await _shopContext.GetShopsAsync();
        // With no shops there is nothing to push, so the cycle ends without calling the processor.
        if (shops.IsNullOrEmpty()) return;

        foreach (var shop in shops)
        {
            try
            {
                await _processor.PushAsync(shop.Mandant, shop.ShopId, cancellationToken);
            }
            catch (ShopifyThrottleException throttleEx)
            {
                _logger.LogWarning(throttleEx,
                    "Shopify throttled the catalog assignment push for Shop {ShopId}; abandoning this cycle.",
                    shop.ShopId);
                // Leaving the loop means shops after this one are not attempted until the next
                // cycle.
                break;
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // An OperationCanceledException is not caught here when this token is cancelled,
                // so it propagates and ends the cycle; other cancellations are logged like any
                // error.
                _logger.LogError(ex, "Error in catalog assignment push for Shop {ShopId}", shop.ShopId);
            }
        }
    }
}
