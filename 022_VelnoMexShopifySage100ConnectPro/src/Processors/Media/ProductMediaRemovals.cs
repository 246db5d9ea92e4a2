using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media;

/// <summary>
/// Derives the product media removals from a SortedList of IShopifyTransferObjects that are ProductMedia.
/// </summary>
internal static class ProductMediaRemovals
{
    // --- PLANNING ---

    /// <summary>
    /// Plan a set of ProductMediaRemovals
    /// </summary>
    internal static ProductMediaRemovalPlan Plan(SortedList<int, IShopifyTransferObject> transferObjects)
    {
        // group the removals per product, while also keeping track of the ones that can't be carried out
        var mediaIdsPerProduct = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var pairsAdded = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // (productId|mediaId) - a medium could be tracked multiple times
        var removalProblems = new List<ProductMediaRemovalProblem>();
        var productProblems = new List<ProductMediaRemovalProblem>();

        foreach (var (sourceIndex, transferObject) in transferObjects)
        {
            if (transferObject.Model is not ProductMedia productMedium)
                continue;

            // no Shopify identifier means the medium was never transferred to Shopify - there's nothing to remove
            var shopifyId = transferObject.ShopifyIdentifier;
            if (string.IsNullOrWhiteSpace(shopifyId))
            {
                removalProblems.Add(new(sourceIndex, $"never transferred to Shopify; file '{Describe(productMedium.Id)}'"));
                continue;
            }

            if (string.IsNullOrWhiteSpace(productMedium.ProductId))
            {
                productProblems.Add(new(sourceIndex, $"product medium '{shopifyId}' without a product id"));
                continue;
            }

            // the same medium may show up multiple times, it only needs to be removed once though
            if (!pairsAdded.Add($"{productMedium.ProductId}|{shopifyId}"))
                continue;

            if (!mediaIdsPerProduct.TryGetValue(productMedium.ProductId, out var mediaIds))
                mediaIdsPerProduct[productMedium.ProductId] = mediaIds = [];
            mediaIds.Add(shopifyId);
        }

        return new(
            mediaIdsPerProduct.Select(x => new ProductMediaRemoval(x.Key, [.. x.Value])).ToArray(),
            removalProblems.ToArray(),
            productProblems.ToArray());
    }

    // --- METHODS ---

    /// <summary>
    /// Build the removal mappings for the transfer objects whose product media was removed from
    /// Shopify. ErpPrimaryKey and ModelName are copied from the transfer object.
    /// </summary>
    internal static IModelKeyMapping[] BuildRemovalMappings(short shopId, IEnumerable<IShopifyTransferObject> removedObjects) =>
        [
            .. removedObjects.Where(IsMappable)
                             .Select(x => new ModelKeyMapping
                             {
                                 ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, x.ShopifyIdentifier!, [KeyValuePair.Create<string, object>(nameof(ProductMedia.ProductId), ((ProductMedia)x.Model).ProductId)]),
                                 OperationType = CrudOperationType.Delete,
                                 ErpPrimaryKey = x.ErpPrimaryKey,
                                 ModelName = x.ModelName
                             })
        ];

    private static bool IsMappable(IShopifyTransferObject transferObject) =>
        !string.IsNullOrWhiteSpace(transferObject.ShopifyIdentifier) && transferObject.Model is ProductMedia productMedium && !string.IsNullOrWhiteSpace(productMedium.ProductId);

    private static string Describe(string id) =>
        !string.IsNullOrWhiteSpace(id) ? id : "-";
}
