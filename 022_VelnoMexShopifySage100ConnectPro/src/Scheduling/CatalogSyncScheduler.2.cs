/*
 * Each cycle refreshes markets and catalogs for every configured shop through the sync processor.
 * It keeps forcing a full refresh until one cycle gets through the whole shop loop without being
 * stopped by throttling or cancellation.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Scheduling;

internal class CatalogSyncScheduler : ChangeTrackingSchedulerBase
{
    private readonly IShopContext _shopContext;
    private readonly CatalogSyncProcessor _processor;
    private readonly ILogger<CatalogSyncScheduler> _logger;
    /// <summary>
    /// Starts false and is set only when a cycle reaches the end of the shop loop.
    /// </summary>
    private bool _initialSyncDone;

    public CatalogSyncScheduler(
        IShopContext shopContext,
        CatalogSyncProcessor processor,
        ILogger<CatalogSyncScheduler> logger,
        SchedulerOptions schedulerOptions)
        : base(logger, schedulerOptions)
    {
        _shopContext = shopContext;
        _processor = processor;
        _logger = logger;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromHours(1);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var shops = await _shopContext.GetShopsAsync();
        if (shops.IsNullOrEmpty()) return;

        // Read once before the loop, so every shop in a cycle gets the same value. On the first
        // cycle, all shops are forced.
        var forceSync = !_initialSyncDone;

        foreach (var shop in shops)
        {
            try
            {
                await _processor.RefreshAsync(shop.Mandant, shop.ShopId, forceSync, cancellationToken);
            }
            catch (ShopifyThrottleException tex)
            {
                _logger.LogWarning(tex, "Shopify throttled the markets/catalogs refresh for Shop {ShopId}; abandoning this cycle.", shop.ShopId);
                // Returning here skips the remaining shops and the flag update, so the next cycle
                // forces a sync again.
                return;
            }
            catch (Exception e) when (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // A failed shop is logged and skipped. It doesn't stop the flag from being set, so
                // that shop is not forced next cycle.
                _logger.LogError(e, "Error refreshing markets/catalogs for Shop {ShopId}", shop.ShopId);
            }
        }

        _initialSyncDone = true;
    }
}
