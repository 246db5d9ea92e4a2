/*
 * Queues ProductVariantMetafield child change requests when Product or Bundle records change.
 * CreateChildrenAsync narrows the incoming key mappings with GetRelevantMappings and returns early
 * when none remain or the model is not configured. Otherwise it creates one child request per
 * distinct shop and ERP key pair, then cleans up the queue for this model.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

/// <summary>
/// Provides child object creation for ProductVariantMetafield model.
/// Creates change requests when ProductVariantMetafield dependencies (Product or Bundle) are created/updated.
/// </summary>
public class ProductVariantMetafieldChildObjectProvider : BaseChildObjectProvider
{
    /// <summary>
    /// Parent names here are matched case-insensitively by the ParentModelNames set.
    /// </summary>
    private const string ProductModelName = "Product";
    private const string BundleModelName = "Bundle";

    public ProductVariantMetafieldChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider) : base(
        viewContext,
        changeRequestContext,
        configurationDataProvider)
    {
    }

    /// <inheritdoc/>
    public override string ModelName => "ProductVariantMetafield";

    /// <inheritdoc/>
    public override HashSet<string> ParentModelNames => new(
    [
        ProductModelName,
        BundleModelName
    ], StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc/>
    public override async Task<bool> CreateChildrenAsync(
        string parentModelName,
        CrudOperationType operationType,
        IModelKeyMapping[] modelKeyMappings)
    {
        IModelKeyMapping[] relevantMappings = GetRelevantMappings(modelKeyMappings);

        if (relevantMappings.IsNullOrEmpty())
        {
            return true;
        }

        // An unconfigured model counts as success, so the parent sync is not failed by it.
        if (ConfigurationDataProvider.FindModel(ModelName) == null)
        {
            return true;
        }

        bool result = true;
        // GetDistinctOwners is lazy, so duplicates are dropped while this loop consumes it.
        foreach ((short shopId, ErpPrimaryKey erpPrimaryKey) in GetDistinctOwners(relevantMappings))
        {
            // Using &= with await keeps creating requests after a failure, and the result is false
            // if any call returned false.
            result &= await ChangeRequestContext.CreateChildChangeRequestAsync(shopId, ModelName, erpPrimaryKey);
        }

        // Cleanup runs once, after every request is created, whatever the result.
        await ChangeRequestContext.CleanupQueueAsync(ModelName);

        return result;
    }

    private static IEnumerable<(short ShopId, ErpPrimaryKey ErpPrimaryKey)> GetDistinctOwners(
        IModelKeyMapping[] modelKeyMappings)
    {
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (IModelKeyMapping mapping in modelKeyMappings)
        {
            ErpPrimaryKey erpPrimaryKey = new(mapping.ErpPrimaryKey);
            // Mappings for the same shop whose keys format to the same text, ignoring case,
            // collapse to one entry, so two rows for shop 1 with keys "A" and "a" give one
            // request.
            string dedupKey = $"{mapping.ShopId}|{erpPrimaryKey}";
            if (seen.Add(dedupKey))
            {
                yield return (mapping.ShopId, erpPrimaryKey);
            }
        }
    }
}
