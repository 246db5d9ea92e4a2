/*
 * Supplies fulfillment changes for the order status queue handling. It overrides only ModelName
 * and LoadChangesAsync; everything else comes from OrderStatusQueueProcessorBase, which receives
 * every constructor dependency unchanged. The class holds no state of its own beyond what it
 * passes to that base.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

/// <summary>
/// Detects delivery (fulfillment) changes of the order status <see cref="OrderStatusMode.View">view</see>, represented as <see cref="Core.Sdk.Const.Model.SalesOrder.Fulfillment"/>.
/// </summary>
public class FulfillmentQueueProcessor(
    IViewContext viewContext,
    IChangeRequestContext changeRequestContext,
    IOrderStatusContext orderStatusContext,
    IChangeTrackingManager changeTrackingManager,
    IConfigurationDataProvider configurationDataProvider,
    IOrderStatusQueueContext orderStatusQueueContext
) : OrderStatusQueueProcessorBase(viewContext, changeRequestContext, orderStatusContext, changeTrackingManager, configurationDataProvider, orderStatusQueueContext)
{
    /// <inheritdoc />
    /// <remarks>The <see cref="ModelName"/> of this processor.</remarks>
    public override string ModelName => "Fulfillment";

    /// <summary>
    /// Forwards both versions in the same order, current then latest, to GetDeliveryChangesAsync.
    /// The task is returned without awaiting it, so an error shows up only where the caller awaits
    /// the result.
    /// </summary>
    protected override Task<OrderStatusQueue[]> LoadChangesAsync(
        long currentChangeTrackingVersion,
        long latestChangeTrackingVersion)
        => OrderStatusContext.GetDeliveryChangesAsync(currentChangeTrackingVersion, latestChangeTrackingVersion);
}
