using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.OrderStatus;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

/// <summary>
/// Base for the four order status processors (cancellation, credit, partial cancellation,
/// return). Each one corresponds to a pseudo model that already has a change tracking, keeps
/// its own pass-through queue (erp.OrderStatusQueue) and loads its own change tracking:
/// a change there does not correspond to a single order and order position, so it cannot be
/// modeled as Shop x ErpModelName change requests.
///
/// Unlike the column change tracking queues (which filter on a column value in the
/// change tracking view), these tables are plain queues: every row there represents a
/// change and must be queued, so the processor hands all rows of its change tracking window
/// over to erp.OrderStatusQueue unfiltered.
/// </summary>
public abstract class OrderStatusQueueProcessorBase
    : BaseModelProcessor,
      IModelChangeQueueProcessor
{
    protected readonly IOrderStatusContext OrderStatusContext;
    private readonly IOrderStatusQueueContext _orderStatusQueueContext;

    protected OrderStatusQueueProcessorBase(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IOrderStatusContext orderStatusContext,
        IChangeTrackingManager changeTrackingManager,
        IConfigurationDataProvider configurationDataProvider,
        IOrderStatusQueueContext orderStatusQueueContext)
        : base(viewContext, changeRequestContext, changeTrackingManager, configurationDataProvider)
    {
        OrderStatusContext = orderStatusContext;
        _orderStatusQueueContext = orderStatusQueueContext;
    }

    public override short Priority
    {
        get
        {
            return 1;
        }
    }

    bool IModelChangeQueueProcessor.CanProcess(string modelName)
    {
        return modelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase);
    }

    async Task IModelChangeQueueProcessor.ProcessChangeTrackingChangesAsync(string modelName)
    {
        Model.Sdk.Database.ChangeTracking? changeTracking = await ChangeTrackingManager.GetChangeTrackingAsync(ModelName);

        if (changeTracking is null)
        {
            throw new InvalidOperationException("No change tracking found for '" + ModelName + "'!");
        }

        OrderStatusQueue[]? changes = await LoadChangesAsync(changeTracking.TargetChangeTrackingVersion, changeTracking.LastChangeTrackingVersion);

        if (changes.IsNullOrEmpty())
        {
            return;
        }

        //Detach: the rows read from the change tracking view carry its @Sys.* metadata columns
        //and would also make the insert view-based - only plain copies may be sent to erp.
        var queueEntries = changes.Select(c => new OrderStatusQueue()
        {
            OrderId = c.OrderId,
            ShopId = c.ShopId,
            StatusType = c.StatusType,
            OrderPositionId = c.OrderPositionId,
            Quantity = c.Quantity,
            DeliveryDocId = c.DeliveryDocId,
            TrackingCompany = c.TrackingCompany,
            TrackingCode = c.TrackingCode,
            TrackingUrl = c.TrackingUrl,
            Reason = c.Reason,
            RefundAmount = c.RefundAmount
        }).ToArray();

        await _orderStatusQueueContext.WriteQueueAsync(queueEntries);
    }

    protected abstract Task<OrderStatusQueue[]?> LoadChangesAsync(long currentChangeTrackingVersion, long latestChangeTrackingVersion);
}
