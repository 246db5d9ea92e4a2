using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Scheduling;

/// <summary>
/// Drives the catalog retail mirror (sml_price -> catalog_price). The mirror
/// itself (the retail price formula, spec 3.6) reads last_changed and is gated
/// on the GLOBAL erp_last_data_import clock — so running it unconditionally every
/// cycle was pure waste (full price scan, formula, hash, and an up-to-3s DLock
/// held against the transfer path and the admin Validate-SML-Feed action). Skip
/// it while the clock is not AtLeast(last_changed): nothing new to mirror. Safe
/// because a clock reset triggers a full SML re-import, which bumps last_changed
/// of the re-imported rows above whatever clock value they equal — so changes and
/// re-imports always lead to a RunAsync, and steady-state idle cycles stop doing
/// pricing work entirely. Higher cycle throttle = less price-change latency, fewer
/// idle cycles; freshness budget is bounded by WaitDelay.
/// </summary>
internal class CatalogSyncScheduler : ChangeTrackingSchedulerBase
{
    private readonly IShopContext _shopContext;
    private readonly Processors.CatalogSyncProcessor _processor;
    private readonly ILogger<CatalogSyncScheduler> _logger;

    public CatalogSyncScheduler(
        IShopContext shopContext,
        Processors.CatalogSyncProcessor processor,
        ILogger<CatalogSyncScheduler> logger,
        SchedulerOptions schedulerOptions)
        : base(logger, schedulerOptions)
    {
        _shopContext = shopContext;
        _processor = processor;
        _logger = logger;
    }

    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(60);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var shops = await _shopContext.GetShopsAsync();
        if (shops.IsNullOrEmpty()) return; // a catalog group can start without any shop

        // catalog_price is GLOBAL (no Mandant) — the first active mandant's price
        // source defines it. The clock is compared globally so every shop shares
        // one mirror run per change.
        var now = DateTimeOffset.UtcNow;
        var firstMandant = shops[0].Mandant;
        var sourceLastChanged = await _processor.GetSourceLastChangedAsync(firstMandant, now, cancellationToken);
        if (sourceLastChanged is null)
        {
            _logger.LogDebug("Catalog retail mirror skipped: no usable last_changed clock (mandant {Mandant}).", firstMandant);
            return;
        }

        var globalClock = await _processor.GetGlobalClockAsync(firstMandant, now, cancellationToken);
        if (globalClock is null || globalClock < sourceLastChanged)
        {
            _logger.LogDebug("Catalog retail mirror skipped: clock {Clock} < source last_changed {LastChanged}.", globalClock, sourceLastChanged);
            return; // nothing new to mirror — no full scan, no lock churn
        }

        _logger.LogDebug("Catalog retail mirror run: clock {Clock} >= source last_changed {LastChanged}.", globalClock, sourceLastChanged);
        foreach (var shop in shops)
        {
            try
            {
                await _processor.RunAsync(shop.Mandant, shop.ShopId, cancellationToken);
            }
            catch (ShopifyThrottleException throttleEx)
            {
                _logger.LogWarning(throttleEx,
                    "Shopify throttled the catalog retail mirror for Shop {ShopId}; abandoning this cycle.",
                    shop.ShopId);
                break;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in catalog retail mirror for Shop {ShopId}", shop.ShopId);
            }
        }
    }
}
