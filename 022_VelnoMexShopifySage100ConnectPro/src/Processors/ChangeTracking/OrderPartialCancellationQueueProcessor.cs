/*
 * Moves order partial cancellation changes into the order status queue: the base class supplies
 * the change tracking window for ModelName, this class only chooses the query that reads it, and
 * the rows are written as copies.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

public class OrderPartialCancellationQueueProcessor
    : OrderStatusQueueProcessorBase
{
    public OrderPartialCancellationQueueProcessor(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IOrderStatusContext orderStatusContext,
        IChangeTrackingManager changeTrackingManager,
        IConfigurationDataProvider configurationDataProvider,
        IOrderStatusQueueContext orderStatusQueueContext)
        : base(viewContext, changeRequestContext, orderStatusContext, changeTrackingManager, configurationDataProvider, orderStatusQueueContext)
    {
    }

    public override string ModelName
    {
        get
        {
            // Renaming this breaks the change tracking lookup, which throws
            // InvalidOperationException when no entry has this name.
            return "OrderPartialCancellation";
        }
    }

    protected override Task<OrderStatusQueue[]> LoadChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion)
    {
        // Both bounds come from the stored change tracking, with Target first and Last second.
        return OrderStatusContext.GetPartialCancellationChangesAsync(currentChangeTrackingVersion, latestChangeTrackingVersion);
    }
}
