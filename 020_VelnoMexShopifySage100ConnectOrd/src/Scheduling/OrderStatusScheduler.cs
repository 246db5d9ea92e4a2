/*
 * Runs the timed order status sync for every shop, with no import gate, so it can run alongside a
 * manual import. Each shop runs in its own try block, so a failing shop is logged and the rest
 * still sync.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Scheduling;

internal class OrderStatusScheduler(
        IShopContext shopContext,
        ILogger<OrderStatusScheduler> logger,
        OrderStatusProcessor orderStatusProcessor,
        SchedulerOptions schedulerOptions)
    : ChangeTrackingSchedulerBase(logger, schedulerOptions)
{
    /// <summary>
    /// The default wait for this scheduler is five minutes, half of the ten used by the order
    /// import.
    /// </summary>
    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromMinutes(5);

    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {
        var shops = await shopContext.GetShopsAsync();
        if (shops.IsNullOrEmpty())
            return;

        foreach (var shop in shops)
        {
            // An exception here is logged and swallowed, so the scheduler run itself never fails
            // because of one shop.
            try
            {
                await orderStatusProcessor.RunAsync(shop.ShopId, cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                Logger.LogError(exception, $"Unable to process OrderStatus updates for shop '{shop.ShopId}'!");
            }
        }
    }
}
