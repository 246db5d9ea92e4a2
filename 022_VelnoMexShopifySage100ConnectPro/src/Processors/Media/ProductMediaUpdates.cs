using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media;

/// <summary>
/// Derives the product media updates from a SortedList of IShopifyTransferObjects that are ProductMedia.
///
/// Two kinds of updates get derived: a product medium with an outdated image gets replaced as a whole
/// (rebuilt from its file id); the other linked product media get an alt text update.
/// </summary>
internal static class ProductMediaUpdates
{
    // --- PLANNING ---

    /// <summary>
    /// Plan the set of ProductMediaUpdates, covering the replacement of product media with outdated images
    /// as well as the alt text updates of all other product media.
    /// </summary>
    internal static ProductMediaUpdatePlan Plan(SortedList<int, IShopifyTransferObject> transferObjects)
    {
        var replacements = new List<ProductMediaReplacement>();
        var altTextUpdates = new List<ProductMediaAltTextUpdate>();
        var problems = new List<ProductMediaUpdateProblem>();

        foreach (var (sourceIndex, transferObject) in transferObjects)
        {
            if (transferObject.Model is not ProductMedia productMedium)
                continue;

            // without a product medium id there's nothing to update or replace
            if (string.IsNullOrWhiteSpace(productMedium.MediaId))
            {
                problems.Add(new(sourceIndex, $"file '{Describe(productMedium.Id)}' has no product medium in SC_PrimaryKeys_ProductMedia"));
                continue;
            }

            if (string.IsNullOrWhiteSpace(productMedium.ProductId))
            {
                problems.Add(new(sourceIndex, $"product medium '{productMedium.MediaId}' without a product id"));
                continue;
            }

            if (!ProductMediaRebuild.IsOutdated(productMedium))
            {
                // the image is still current - only the alt text is updated
                altTextUpdates.Add(new(sourceIndex, productMedium.ProductId, productMedium.MediaId, productMedium.AltText));
                continue;
            }

            // an outdated product medium is replaced as a whole, rebuilt from the file id
            if (string.IsNullOrWhiteSpace(transferObject.ShopifyIdentifier))
            {
                problems.Add(new(sourceIndex, $"product medium '{productMedium.MediaId}' shows an exchanged image content, but the row carries no file id to rebuild it from"));
                continue;
            }

            replacements.Add(new(sourceIndex, productMedium.ProductId, transferObject.ShopifyIdentifier, productMedium.MediaId, productMedium.AltText));
        }

        return new(replacements.ToArray(), altTextUpdates.ToArray(), problems.ToArray());
    }

    private static string Describe(string id) =>
        !string.IsNullOrWhiteSpace(id) ? id : "-";

    /// <summary>
    /// Derive the order that the media should have after the rebuild is applied: the old media ids are
    /// swapped for the new ones of the rebuilt media.
    /// </summary>
    internal static string[] BuildTargetOrder(string[] orderBeforeRebuild, IReadOnlyDictionary<string, string> newMediaIdsByOldMediaId) =>
        [
            // media that weren't replaced keep their id
            .. orderBeforeRebuild.Select(mediaId => newMediaIdsByOldMediaId.TryGetValue(mediaId, out var newMediaId) ? newMediaId : mediaId)
        ];

    /// <summary>
    /// Select the alt text updates whose media ids were not acknowledged yet.
    /// </summary>
    internal static ProductMediaAltTextUpdate[] SelectUnacknowledged(IEnumerable<ProductMediaAltTextUpdate> altTextUpdates, IEnumerable<string> acknowledgedMediaIds)
    {
        var acknowledged = acknowledgedMediaIds.ToHashSet(StringComparer.OrdinalIgnoreCase);
        return
        [
            .. altTextUpdates.Where(x => !acknowledged.Contains(x.MediaId))
        ];
    }

    // --- METHODS ---

    /// <summary>
    /// Build the mappings for the transfer objects whose product media got replaced by a new one - they carry
    /// the new product medium id of the rebuilt medium.
    ///
    /// ErpPrimaryKey and ModelName are copied from the transfer object.
    /// </summary>
    internal static IModelKeyMapping[] BuildRebuildMappings(short shopId, IEnumerable<KeyValuePair<IShopifyTransferObject, string>> rebuiltObjects) =>
        [
            .. rebuiltObjects.Where(x => x.Key.Model is ProductMedia { ProductId: not null } && !string.IsNullOrWhiteSpace(x.Value))
                             .Select(x => new ModelKeyMapping
                             {
                                 ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, x.Value!, [KeyValuePair.Create<string, object>(nameof(ProductMedia.ProductId), ((ProductMedia)x.Key.Model).ProductId)]),
                                 OperationType = CrudOperationType.Update,
                                 ErpPrimaryKey = x.Key.ErpPrimaryKey,
                                 ModelName = x.Key.ModelName
                             })
        ];
}
