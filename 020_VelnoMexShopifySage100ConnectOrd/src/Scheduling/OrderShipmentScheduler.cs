/*
 * Runs the order shipment processor for every shop on a recurring schedule driven by the base
 * scheduler. Each shop is processed in turn, and a failure for one shop is logged without stopping
 * the others.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Scheduling
{
    using Data.Context.Sdk.Contracts.Context;
    using Microsoft.Extensions.Logging;
    using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
    using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

    internal class OrderShipmentScheduler : ChangeTrackingSchedulerBase
    {
        private readonly IShopContext _shopContext;
        private readonly OrderShipmentProcessor _orderShipmentProcessor;

        public OrderShipmentScheduler(IShopContext shopContext, ILogger<OrderShipmentScheduler> logger, OrderShipmentProcessor orderShipmentProcessor, SchedulerOptions schedulerOptions)
            : base(logger, schedulerOptions)
        {
            _orderShipmentProcessor = orderShipmentProcessor;
            _shopContext = shopContext;
        }

        /// <summary>
        /// Twenty minutes is this scheduler's default wait between passes.
        /// </summary>
        protected override TimeSpan DefaultWaitDelay => TimeSpan.FromMinutes(20);

        protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
        {
            var shops = await _shopContext.GetShopsAsync();

            // With no shops, the pass ends before any processor work.
            if (shops.IsNullOrEmpty())
            {
                return;
            }

            foreach (var shop in shops)
            {
                try
                {
                    await _orderShipmentProcessor.RunAsync(shop.ShopId, cancellationToken);
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
                {
                    Logger.LogError(ex, $"Unable to process OrderShipments for shop '{shop.ShopId}'!");
                }
            }
        }
    }
}
