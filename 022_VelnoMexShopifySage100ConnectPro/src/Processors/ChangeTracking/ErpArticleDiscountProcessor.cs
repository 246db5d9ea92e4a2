/*
 * Writes the ERP discount change queue for the model "ErpArticleDiscount". CanProcess admits only
 * that model name. ProcessChangeTrackingChangesAsync then reads the model's change tracking record
 * and passes its two versions to the discount calculation context, which writes the queue. Nothing
 * is kept between calls; each run depends only on the tracking record stored at that moment.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Processing;
using System;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

/// <summary>
/// Detects discount changes in ERP, writes the according <see cref="VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context.IDiscountCalculationContext.WriteLatestChangesQueueAsync"/>.
/// </summary>
/// <remarks>Should run with <see cref="IModelProcessor.Priority"/> 1.</remarks>
public class ErpArticleDiscountProcessor(
    IViewContext viewContext,
    IChangeRequestContext changeRequestContext,
    IChangeTrackingManager changeTrackingManager,
    IConfigurationDataProvider configurationDataProvider,
    IDiscountCalculationContext discountCalculationContext
) : BaseModelProcessor(viewContext, changeRequestContext, changeTrackingManager, configurationDataProvider), IModelChangeQueueProcessor
{
    /// <inheritdoc />
    /// <remarks>Should run with priority 1.</remarks>
    public override short Priority => 1;
    /// <inheritdoc />
    public override string ModelName => "ErpArticleDiscount";

    /// <summary>
    /// The match ignores case, so "erparticlediscount" is accepted too; every other model name
    /// returns false and leaves the queue untouched.
    /// </summary>
    bool IModelChangeQueueProcessor.CanProcess(string modelName) => modelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The modelName argument is never read; the tracking lookup always uses ModelName, so a caller
    /// passing another name still gets the discount queue.
    /// </summary>
    async Task IModelChangeQueueProcessor.ProcessChangeTrackingChangesAsync(string modelName)
    {
        // Without a tracking record the run stops with InvalidOperationException naming the model,
        // and no queue is written.
        var changeTracking = await ChangeTrackingManager.GetChangeTrackingAsync(ModelName)
            ?? throw new InvalidOperationException($"No change tracking found for '{ModelName}'!");
        // Both versions are passed unchanged from the tracking record, target first and last
        // second; the context decides which ERP rows lie between them.
        await discountCalculationContext.WriteLatestChangesQueueAsync(
            changeTracking.TargetChangeTrackingVersion,
            changeTracking.LastChangeTrackingVersion);
    }
}
