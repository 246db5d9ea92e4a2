/*
 * Queues one child change request for each shop and owning product or bundle whose metafield rows
 * appear in the incoming key mappings. The mappings are filtered, then collapsed to distinct
 * shop-and-owner pairs by dropping the variation column, and each pair becomes one request. The
 * model's queue is cleaned up once after all inserts.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

/// <summary>
/// Provides child change-request inserts for product metafields whose parent is a
/// <c>Product</c> or a <c>Bundle</c>.
/// </summary>
public class ProductMetafieldChildObjectProvider : BaseChildObjectProvider
{
    private const string ProductModelName = "Product";
    private const string BundleModelName  = "Bundle";
    private const string VariationColumn  = "AuspraegungId";

    public ProductMetafieldChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider) : base(viewContext, changeRequestContext, configurationDataProvider)
    {
    }

    public override string ModelName => "ProductMetafield";

    /// <summary>
    /// A new set is built on each access, and it matches case-insensitively, so "bundle" also
    /// counts as a parent.
    /// </summary>
    public override HashSet<string> ParentModelNames =>
        new([ProductModelName, BundleModelName], StringComparer.OrdinalIgnoreCase);

    public override async Task<bool> CreateChildrenAsync(
        string parentModelName,
        CrudOperationType operationType,
        IModelKeyMapping[] modelKeyMappings)
    {
        var relevantMappings = GetRelevantMappings(modelKeyMappings);
        // An empty input is treated as success, not as a failure.
        if (relevantMappings.IsNullOrEmpty())
        {
            return true;
        }

        // Skip when no ProductMetafield model is configured.
        if (ConfigurationDataProvider.FindModel(ModelName) == null)
        {
            return true;
        }

        var result = true;
        foreach (var (shopId, erpPrimaryKey) in GetDistinctOwners(relevantMappings))
        {
            // The non-short-circuiting &= still queues every remaining owner after a failure, and
            // the method reports false if any insert failed.
            result &= await ChangeRequestContext.CreateChildChangeRequestAsync(shopId, ModelName, erpPrimaryKey);
        }

        // Runs once after the loop, whether or not any insert failed.
        await ChangeRequestContext.CleanupQueueAsync(ModelName);

        return result;
    }

    /// <summary>
    /// Collapses metafield rows to their owning entity by dropping the <c>AuspraegungId</c>
    /// component of the key, returning each shop and owner key once.
    /// </summary>
    private static IEnumerable<(short ShopId, ErpPrimaryKey ErpPrimaryKey)> GetDistinctOwners(
        IModelKeyMapping[] modelKeyMappings)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var map in modelKeyMappings)
        {
            // Two rows of shop 1 that differ only in AuspraegungId reduce to the same owner key,
            // so they produce a single request.
            var ownerKey = new ErpPrimaryKey(map.ErpPrimaryKey).Without(VariationColumn);
            // The shop id is part of the key, so the same owner in shops 1 and 2 still yields two
            // requests.
            var compound = $"{map.ShopId}|{ownerKey}";
            // Add returns false for a repeat, so only the first occurrence is yielded and the
            // input order is kept.
            if (seen.Add(compound))
            {
                yield return (map.ShopId, ownerKey);
            }
        }
    }
}
