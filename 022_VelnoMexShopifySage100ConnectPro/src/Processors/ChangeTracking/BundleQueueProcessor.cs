using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Processing;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

/// <summary>
/// Re-labels <see cref="VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.Model.Product.Bundle">bundle</see>s from the <see cref="VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.Model.Product.Product">product</see> queue.
/// </summary>
/// <remarks>
/// <para>
/// Change detection queues a product per <c>ProductVariant</c>, so a <see href="{docsPath}/condition/bundles">bundle</see> - a product with a fixed component list -
/// is only found when its code is looked up in <c>ProductVariant.Code</c>. Picking that up as a plain product make Shopify request every component from the ERP again;
/// so such rows are re-labelled into the <see href="{docsPath}/status/changetracking">change tracking model name</see> <c>Bundle</c> and handled by the
/// <see cref="Factories.ProcessorFactory"/> with a bundle specific mapper.
/// </para>
/// </remarks>
public class BundleQueueProcessor(
    IViewContext viewContext,
    ILogger<BundleQueueProcessor> logger,
    IChangeRequestContext changeRequestContext,
    IChangeTrackingManager changeTrackingManager,
    IConfigurationDataProvider configurationDataProvider
) : BaseModelProcessor(viewContext, changeRequestContext, changeTrackingManager, configurationDataProvider), IModelChangeQueueProcessor
{
    private const string SourceModelName = "Product";
    private const string BundleModelName = "Bundle";
    private const string ProductViewName = "SC_vwData_ProductVariant";
    private const string StuecklistentypColumn = "Stuecklistentyp";
    internal const int BundleStuecklistentyp = 2;

    /// <summary>
    /// Needs to run <b>after</b> <see cref="ProductVariantQueueProcessor"/> - the detection queue is filled by
    /// <see cref="ProductVariantQueueProcessor.ProcessChangeTrackingChangesAsync"/>.
    /// </summary>
    public override short Priority => 1;
    /// <inheritdoc />
    /// <remarks>The <see cref="ModelName"/> of this processor.</remarks>
    public override string ModelName => BundleModelName;

    bool IModelChangeQueueProcessor.CanProcess(string modelName) => false;

    Task IModelChangeQueueProcessor.ProcessChangeTrackingChangesAsync(string modelName)
        => throw new NotSupportedException($"'{nameof(BundleQueueProcessor)}' only re-labels change requests and does not replace change detection.");

    async Task IModelChangeQueueProcessor.ApplyModelNameOverridesAsync(string modelName)
    {
        if (!modelName.Equals(SourceModelName, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        var discriminators = await ChangeRequestContext.GetChangeRequestDiscriminatorsAsync(
            SourceModelName,
            ConnectivityProcessingState.New,
            ProductViewName,
            StuecklistentypColumn);
        var bundleGuids = discriminators
            .Where(x => x.Value == BundleStuecklistentyp)
            .Select(x => x.Key)
            .ToArray();
        if (bundleGuids.Length > 0)
        {
            await ChangeRequestContext.UpdateModelNameAsync(bundleGuids, BundleModelName);
        }
        await CollapseDuplicatesAsync();
    }

    /// <summary>Preserves set semantics for change requests under the changed model name.</summary>
    private async Task CollapseDuplicatesAsync()
    {
        try
        {
            await ChangeRequestContext.CleanupQueueAsync(BundleModelName);
        } catch (Exception e)
        {
            logger.LogError(e, "Unable to collapse duplicate '{ModelName}' change requests - a bundle may be transferred twice.", BundleModelName);
        }
    }
}
