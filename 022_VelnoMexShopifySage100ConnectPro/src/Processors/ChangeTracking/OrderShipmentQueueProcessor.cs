/*
 * Copies tracked order shipment changes into a queue. The change tracking record for
 * "OrderShipment" supplies a version range. The shipment context returns the rows changed in that
 * range. Each row is mapped to an OrderShipmentQueue entry and the batch is written through the
 * queue context. The change tracking record must exist before anything is read, and an empty
 * change set ends the run without a write.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderShipment;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

/// <summary>
/// The queue methods are explicit interface implementations, so callers reach them only through
/// IModelChangeQueueProcessor.
/// </summary>
public class OrderShipmentQueueProcessor : Sdk.Processing.BaseModelProcessor, IModelChangeQueueProcessor, IModelProcessor
{
    private readonly IOrderShipmentContext _orderShipmentContext;
    private readonly IOrderShipmentQueueContext _orderShipmentQueueContext;

    public OrderShipmentQueueProcessor(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IOrderShipmentContext orderShipmentContext,
        IChangeTrackingManager changeTrackingManager,
        IConfigurationDataProvider configurationDataProvider,
        IOrderShipmentQueueContext orderShipmentQueueContext)
        : base(viewContext, changeRequestContext, changeTrackingManager, configurationDataProvider)
    {
        _orderShipmentQueueContext = orderShipmentQueueContext;
        _orderShipmentContext = orderShipmentContext;
    }

    public override short Priority => 1;

    public override string ModelName => "OrderShipment";

    /// <summary>
    /// Case-insensitive, so "ordershipment" and "ORDERSHIPMENT" both match.
    /// </summary>
    bool IModelChangeQueueProcessor.CanProcess(string modelName) =>
        modelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase);

    async Task IModelChangeQueueProcessor.ProcessChangeTrackingChangesAsync(string modelName)
    {
        // A missing change tracking record is treated as an error rather than as no changes.
        var changeTracking =
            await ChangeTrackingManager.GetChangeTrackingAsync("OrderShipment") ??
            throw new InvalidOperationException("No change tracking found!");

        // The target version is passed first and the last version second, matching the context's
        // parameter order.
        var orderShipmentQueues = await _orderShipmentContext
            .GetLatestChangesAsync(changeTracking.TargetChangeTrackingVersion, changeTracking.LastChangeTrackingVersion);

        // The null-conditional covers a null result. Together with the emptiness check, both cases
        // skip the write below.
        if (orderShipmentQueues?.IsNullOrEmpty() ?? true)
        {
            return;
        }

        // Copies seven fields per row. ToArray materializes the batch once so the whole set is
        // written in a single call.
        var orderShipmentQueueMapped = orderShipmentQueues.Select(s => new OrderShipmentQueue
        {
            OrderId = s.OrderId,
            OrderPositionId = s.OrderPositionId,
            DispatchTypeLabel = s.DispatchTypeLabel,
            Quantity = s.Quantity,
            ShipmentTime = s.ShipmentTime,
            ShopId = s.ShopId,
            TrackingCode = s.TrackingCode
        }).ToArray();

        await _orderShipmentQueueContext.WriteQueueAsync(orderShipmentQueueMapped);
    }
}
