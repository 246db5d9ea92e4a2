/*
 * Reads a shop's queued shipment records and pushes each record's dispatch label and tracking code
 * onto the order's most recent fulfillment through an order client, then deletes the record once
 * the update succeeds. RunAsync loads the queue, gets one client for the shop and handles entries
 * one at a time. A failure on one entry is logged and the loop moves on, so that entry stays
 * queued for a later run. Entries without a label or tracking code are skipped and left in the
 * queue.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Processors
{
    using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
    using Microsoft.Extensions.Logging;
    using Data.Context.Sdk.Contracts.Context;
    using ShopifyClient.Sdk.Clients;
    using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;

    internal class OrderShipmentProcessor
    {
        private readonly ILogger<OrderShipmentProcessor> _logger;
        private readonly IGraphQLClientFactory _orderClientFactory;
        private readonly IOrderShipmentQueueContext _orderShipmentQueueContext;

        public OrderShipmentProcessor(ILogger<OrderShipmentProcessor> logger, IGraphQLClientFactory orderClientFactory, IOrderShipmentQueueContext orderShipmentQueueContext)
        {
            _orderShipmentQueueContext = orderShipmentQueueContext;
            _orderClientFactory = orderClientFactory;
            _logger = logger;
        }

        public async Task RunAsync(short shopId, CancellationToken cancellationToken)
        {
            var orderShipments = await _orderShipmentQueueContext.GetByShopIdAsync(shopId);

            if (orderShipments.IsNullOrEmpty())
            {
                return;
            }

            // One client is created per shop and reused for every entry in the loop.
            var client = _orderClientFactory.GetOrderClient(shopId);

            foreach (var orderShipment in orderShipments)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await ProcessSingleShipmentAsync(client, orderShipment, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Catching here keeps one bad entry from stopping the rest; since deletion
                    // never ran, the entry is retried on the next run.
                    _logger.LogError(ex, $"Unable to process OrderShipment for {orderShipment.OrderId}");
                }
            }
        }

        private async Task ProcessSingleShipmentAsync(IOrderClient client, OrderShipmentQueue orderShipmentQueue, CancellationToken cancellationToken)
        {
            // Incomplete entries return without throwing or deleting, so they stay queued until
            // both values are filled in.
            if (string.IsNullOrWhiteSpace(orderShipmentQueue.DispatchTypeLabel) || string.IsNullOrWhiteSpace(orderShipmentQueue.TrackingCode))
            {
                return;
            }

            var fulfillmentDto = await client.GetFulfillmentDataAsync(orderShipmentQueue.OrderId, cancellationToken);

            // The null-conditional chain with ?? true treats a missing order, a null fulfillment
            // list and an empty list alike as having no fulfillments.
            if (fulfillmentDto.Order?.Fulfillments?.IsNullOrEmpty() ?? true)
            {
                throw new Exception($"Order {orderShipmentQueue.OrderId} does not have any fulfillments");
            }

            // The last element of the returned list is taken as the latest fulfillment, so this
            // relies on the order in which the client returns them.
            var latestFulfillment = fulfillmentDto.Order.Fulfillments.LastOrDefault();
            if (string.IsNullOrWhiteSpace(latestFulfillment?.Id))
            {
                throw new Exception($"Order {orderShipmentQueue.OrderId} does not have a fulfillment id");
            }

            await client.UpdateTrackingDataAsync(
                latestFulfillment.Id,
                orderShipmentQueue.DispatchTypeLabel,
                [orderShipmentQueue.TrackingCode],
                null,
                cancellationToken: cancellationToken);

            // Deletion comes only after the tracking update returns, so an update that throws
            // leaves the entry queued for retry.
            await _orderShipmentQueueContext.DeleteAsync(orderShipmentQueue, cancellationToken);
        }
    }
}
