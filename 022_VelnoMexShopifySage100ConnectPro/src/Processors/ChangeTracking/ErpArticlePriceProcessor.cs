/*
 * Writes the ERP price change queue for the model "ErpArticlePrice". CanProcess admits only that
 * name. ProcessChangeTrackingChangesAsync reads the tracking record under a literal that equals
 * ModelName and passes its two versions to the price calculation context. The class follows the
 * same steps as the discount processor; only the context and the model differ.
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
/// Detects price changes in ERP, writes the according <see cref="VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context.IPriceCalculationContext.WriteLatestChangesQueueAsync"/>.
/// </summary>
/// <remarks>Should run with <see cref="IModelProcessor.Priority"/> 1.</remarks>
public class ErpArticlePriceProcessor(
    IViewContext viewContext,
    IChangeRequestContext changeRequestContext,
    IChangeTrackingManager changeTrackingManager,
    IConfigurationDataProvider configurationDataProvider,
    IPriceCalculationContext priceCalculationContext
) : BaseModelProcessor(viewContext, changeRequestContext, changeTrackingManager, configurationDataProvider), IModelChangeQueueProcessor
{
    /// <inheritdoc />
    /// <remarks>Should run with priority 1.</remarks>
    public override short Priority => 1;
    /// <inheritdoc />
    public override string ModelName => "ErpArticlePrice";

    /// <summary>
    /// Case-insensitive comparison: "ERPARTICLEPRICE" qualifies, any other model name yields false.
    /// </summary>
    bool IModelChangeQueueProcessor.CanProcess(string modelName) => modelName.Equals(ModelName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The modelName parameter is ignored; the lookup below always targets the price model.
    /// </summary>
    async Task IModelChangeQueueProcessor.ProcessChangeTrackingChangesAsync(string modelName)
    {
        // The key is the literal "ErpArticlePrice", not ModelName, so the two must be kept equal.
        // The exception message does not name the model.
        var changeTracking = await ChangeTrackingManager.GetChangeTrackingAsync("ErpArticlePrice")
            ?? throw new InvalidOperationException($"No change tracking found!");
        // Target version is passed before last version, straight from the record and without any
        // check of their order.
        await priceCalculationContext.WriteLatestChangesQueueAsync(
            changeTracking.TargetChangeTrackingVersion,
            changeTracking.LastChangeTrackingVersion);
    }
}
