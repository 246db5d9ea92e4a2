using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Processing;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChangeTracking;

/// <summary>
/// Re-labels change requests of members of a <see href="{docsPath}/condition/bundles">product group</see> from the <see cref="Core.Sdk.Const.Model.Product.Product">product</see> queue.
/// </summary>
/// <remarks>
/// Change detection queues a product per <c>ProductVariant</c>, so a <see href="{docsPath}/condition/bundles">product group</see>'s members are only found when their
/// codes are looked up in <c>ProductVariant.Code</c>. Such product requests are therefore re-keyed into the
/// <see href="{docsPath}/status/changetracking">change tracking model name</see> <c>ProductGroup</c>, so the group is transferred as one product; the remaining
/// member requests of other models are discarded.
/// </remarks>
public class GroupMemberQueueProcessor(
    IViewContext viewContext,
    ILogger<GroupMemberQueueProcessor> logger,
    IChangeRequestContext changeRequestContext,
    IChangeTrackingManager changeTrackingManager,
    IConfigurationDataProvider configurationDataProvider,
    IProductGroupContext productGroupContext
) : BaseModelProcessor(viewContext, changeRequestContext, changeTrackingManager, configurationDataProvider), IModelChangeQueueProcessor
{
    private const string GroupModelName = "ProductGroup";
    private const string ProductModelName = "Product";

    /// <inheritdoc />
    /// <remarks>
    /// <see cref="BundleQueueProcessor"/> runs earlier (priority 1) - a <see href="{docsPath}/condition/bundles">bundle</see> is transferred on its own and never goes
    /// through the product group handling.
    /// </remarks>
    public override short Priority => 2;
    /// <inheritdoc />
    public override string ModelName => GroupModelName;

    bool IModelChangeQueueProcessor.CanProcess(string modelName) => false;

    Task IModelChangeQueueProcessor.ProcessChangeTrackingChangesAsync(string modelName)
        => throw new NotSupportedException($"'{nameof(GroupMemberQueueProcessor)}' etikettiert Änderungsanforderungen nur um und ersetzt die Änderungserkennung nicht.");

    async Task IModelChangeQueueProcessor.ApplyModelNameOverridesAsync(string modelName)
    {
        // variant level models are neither re-keyed nor discarded
        if (ProductGroupModels.VariantLevelModels.Contains(modelName))
        {
            return;
        }
        if (modelName.Equals(ProductModelName, StringComparison.OrdinalIgnoreCase))
        {
            await RekeyToGroupAsync(modelName);
        }
        await DiscardRemainingAsync(modelName);
    }

    /// <summary>
    /// Moves the product requests of a product group's members onto the <see href="{docsPath}/status/changetracking">change tracking model name</see> <c>ProductGroup</c>.
    /// </summary>
    private async Task RekeyToGroupAsync(string modelName)
    {
        var rekeyed = await productGroupContext.RekeyToGroupAsync(modelName, ConnectivityProcessingState.New);
        if (rekeyed == 0)
        {
            return;
        }
        logger.LogInformation("{Rekeyed} Änderungsanforderungen für '{ModelName}' auf das Modell '{GroupModelName}' umgeschlüsselt: die Artikel gehören zu einer Produktgruppe und werden als ein Produkt übertragen.", rekeyed, modelName, GroupModelName);
        await CollapseDuplicatesAsync();
    }

    /// <summary>
    /// Discards the remaining change requests of a product group's members for the given model - the leading item is transferred instead.
    /// </summary>
    private async Task DiscardRemainingAsync(string modelName)
    {
        var memberGuids = await productGroupContext.GetGroupMemberChangeRequestGuidsAsync(
            modelName,
            ConnectivityProcessingState.New);
        if (memberGuids.Count == 0)
        {
            return;
        }
        var discarded = await ChangeRequestContext.DiscardAsync(memberGuids);
        logger.LogInformation("{Discarded} von {Found} Änderungsanforderungen für '{ModelName}' verworfen: die Artikel sind Mitglied einer Produktgruppe, und dieses Modell beschreibt die Produktebene - die bedient der Leitartikel.", discarded, memberGuids.Count, modelName);
    }

    /// <summary>Preserves set semantics for change requests under the changed model name.</summary>
    private async Task CollapseDuplicatesAsync()
    {
        try
        {
            await ChangeRequestContext.CleanupQueueAsync(GroupModelName);
        } catch (Exception e)
        {
            logger.LogError(e, "Die Dubletten der Änderungsanforderungen für '{ModelName}' ließen sich nicht zusammenfassen - eine Gruppe wird möglicherweise mehrfach übertragen.", GroupModelName);
        }
    }
}
