/*
 * Each cycle loads the configured shops and provisions markets and catalogs for them one at a time
 * through the provisioning processor. A failure in one shop is contained, except for throttling
 * and cancellation.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Scheduling;

internal class CatalogProvisioningScheduler : ChangeTrackingSchedulerBase
{
    private readonly IShopContext _shopContext;
    private readonly CatalogProvisioningProcessor _processor;
    private readonly ILogger<CatalogProvisioningScheduler> _logger;

    public CatalogProvisioningScheduler(
        IShopContext shopContext,
        CatalogProvisioningProcessor processor,
        ILogger<CatalogProvisioningScheduler> logger,
        SchedulerOptions schedulerOptions)
        : base(logger, schedulerOptions)
    {
        _shopContext = shopContext;
        _processor = processor;
        _logger = logger;
    }

    /// <summary>
    /// A default wait of five minutes, overriding the base scheduler's value.
    /// </summary>
    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromMinutes(5);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var shops = await _shopContext.GetShopsAsync();
        // A null or empty shop list ends the cycle without doing any work.
        if (shops.IsNullOrEmpty()) return;

        foreach (var shop in shops)
        {
            try
            {
                await _processor.ProvisionAsync(shop.Mandant, shop.ShopId, cancellationToken);
            }
            catch (ShopifyThrottleException tex)
            {
                _logger.LogWarning(tex, "Shopify throttled the provisioning for Shop {ShopId}; abandoning this cycle.", shop.ShopId);
                // Breaking out skips the shops after this one until the next cycle, so they don't
                // hit the same limit.
                break;
            }
            catch (Exception e) when (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // Other errors are logged and the loop goes on to the next shop. The filter lets
                // an OperationCanceledException raised after cancellation was requested propagate
                // instead.
                _logger.LogError(e, "Error provisioning markets/catalogs for Shop {ShopId}", shop.ShopId);
            }
        }
    }
}
